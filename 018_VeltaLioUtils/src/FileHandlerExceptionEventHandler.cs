/*
 * Declares the callback signature for handlers that receive a sender and a
 * FileHandlerExceptionEventArgs.
 */
namespace VeltaLio.Utils
{
    public delegate void FileHandlerExceptionEventHandler(object sender, FileHandlerExceptionEventArgs e);
    
}
