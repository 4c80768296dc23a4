/*
 * Upload entry for the model file; it adds nothing to UploadFile.
 */
namespace Flex.Desktop.Common.Upload
{
    public class ModelFile : UploadFile
    {
    }
}
