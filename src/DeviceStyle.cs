/*
 * Gives the two values explicit numbers: Muti is 0x00 and Sigle is 0x01.
 */
namespace SolteZo
{

    //机器的类型：多头，单头
    public enum DeviceStyle
    {
        Muti = 0x00, Sigle = 0x01
    };
}
