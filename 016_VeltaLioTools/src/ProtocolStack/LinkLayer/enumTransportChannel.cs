namespace VeltaLio.Tools.ProtocolStack.LinkLayer
{
    /// <summary>
    /// Members have no explicit values, so TCP is zero and the default; reordering or inserting
    /// changes stored or transmitted numbers.
    /// </summary>
    public enum enumTransportChannel
    {
        TCP,               //VeltaLio client-server core communication is over raw TCP channel
        UDP,               //VeltaLio client-server core communication is over raw UDP channel
        STCP,              //VeltaLio client-server core communication is over raw TCP channel with SSL
        HTTP,              //VeltaLio client-server core communication is over HTTP channel
        HTTPS              //VeltaLio client-server core communication is over HTTP channel with SSL
    }
}
