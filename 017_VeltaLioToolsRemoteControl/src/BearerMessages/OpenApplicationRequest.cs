/*
 * Request whose payload is a single Unicode application name. __GetBytes writes only that string,
 * and __Parse reads it back from offset 0 of the body.
 */
using VeltaLio.Tools.Messages;
using System.Runtime.CompilerServices;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class OpenApplicationRequest : BearerRequestMessage
    {
	    private readonly STRING_UNICODE appName;

        public OpenApplicationRequest() : base()
        {
	        classID = 62;
	        this.appName = new STRING_UNICODE();
	    }

        public string AppName
        {
            get { return appName.Data; }
            set { appName.Data = value; }
        }

	    protected override byte[] __GetBytes()
	    {
		    return appName.Convert();
	    }

	    protected override void __Parse(byte[] data)
	    {
		    appName.Parse(data, 0);
	    }
    }
}
