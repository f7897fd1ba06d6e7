using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// This message is used to request that the RDA execute the application
    /// specified in the request. It is the responsibility of the RDA to find 
    /// the application and execute it.
    /// </summary>
    public class ExecuteApplicationRequest : BearerRequestMessage
    {
        /// <summary>
        /// The three strings are laid out back to back in this declaration order.
        /// </summary>
        STRING_UNICODE appName;
        STRING_UNICODE appFullPath;
        STRING_UNICODE arguments;

        public ExecuteApplicationRequest()
        {
            classID = 32;
            appName = new STRING_UNICODE();
            appFullPath = new STRING_UNICODE();
            arguments = new STRING_UNICODE();
        }

        /// <summary>
        /// Friendly Name of the application to execute
        /// </summary>
        public string ApplicationName
        {
            get { return appName.Data; }
            set { appName.Data = value; }
        }

        /// <summary>
        /// Full path to the application to execute
        /// </summary>
        public string ApplicationPath
        {
            get { return appFullPath.Data; }
            set { appFullPath.Data = value; }
        }

        /// <summary>
        /// Arguments, if any, to use while launching the application.
        /// </summary>
        public string Arguments
        {
            get { return arguments.Data; }
            set { arguments.Data = value; }
        }

        #region implementation

        /// <summary>
        /// Layout: name, full path and arguments, each a STRING_UNICODE, with no separators added
        /// between them.
        /// </summary>
        protected override byte[] __GetBytes()
        {
            // array contains bytes of appName.DataLength + appFullPath.DataLength + arguments.DataLenth
            byte[] retValue = new byte[appName.DataLength + appFullPath.DataLength + arguments.DataLength];

            Buffer.BlockCopy(appName.Convert(), 0, retValue, 0, appName.DataLength);
            Buffer.BlockCopy(appFullPath.Convert(), 0, retValue, appName.DataLength, appFullPath.DataLength);
            // Arguments start at the combined length of the name and path, for example 10 + 30 =
            // offset 40.
            Buffer.BlockCopy(arguments.Convert(), 0, retValue, appName.DataLength +
                             appFullPath.DataLength, arguments.DataLength);
            return retValue;
        }

        /// <summary>
        /// Must read the fields in the same order as __GetBytes. Each offset is the sum of the
        /// lengths parsed so far.
        /// </summary>
        protected override void __Parse(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            appName.Parse(data, 0, 0);
            appFullPath.Parse(data, appName.DataLength, 0);
            arguments.Parse(data, appName.DataLength + appFullPath.DataLength, 0);
        }

        #endregion
    }
}
