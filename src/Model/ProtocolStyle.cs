namespace SolteZo.Model
{
    enum ProtocolStyle
    {
        /// <summary>
        /// The protocol family that frames device data.
        /// </summary>
        SerialPro, TCPPro, UDPPro
    }
}
