/*
 * Plain record of one logged error, with every field kept as a string.
 */
namespace Agilent.Instrumentation.Framework.Core.Logger
{
    public class AppError
    {
        public string ErrorID;
        public string ErrorTitle;
        public string ErrorDescription;
        public string ErrorDateTime;
        public string ErrorType;
    }
}
