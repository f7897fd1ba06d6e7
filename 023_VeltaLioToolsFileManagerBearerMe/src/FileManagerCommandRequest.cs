/*
 * Abstract base for file manager command requests; it adds nothing to BearerRequestMessage.
 */
namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public abstract class FileManagerCommandRequest : VeltaLio.Tools.Messages.BearerRequestMessage
    {

    }
}
