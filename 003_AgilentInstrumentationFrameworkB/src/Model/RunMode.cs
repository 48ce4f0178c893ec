
/*
 * Three run modes numbered from zero: complete, pre-PCR only, post-PCR only.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    public enum RunMode
    {

        Complete = 0,
        Pre_PCROnly,
        Post_PCROnly,
    }
}
