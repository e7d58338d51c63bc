/*
 * Lists three transport kinds for protocols: serial, TCP and UDP.
 */
namespace SolteZo.Model
{
    enum ProtocolStyle
    {
        SerialPro, TCPPro, UDPPro
    }
}
