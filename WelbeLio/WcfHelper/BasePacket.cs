namespace WelbeLio.WcfHelper
{
    /// <summary>
    /// A string payload sent over a WCF contract; GetData gives it in the form the receiver uses.
    /// </summary>
    public abstract class BasePacket
    {
        protected BasePacket(string data)
        {
            Data = data;
        }

        public string Data { get; set; }

        public abstract string GetData();
    }
}
