/*
 * Holds one static ContainerCollection, created when the type is first used and shared through
 * Container; the instance constructor does nothing.
 */
namespace Agilent.Instrumentation.Framework.Core.Container
{
    public class ContainerLoader
    {
        #region Constructors (1)

        public ContainerLoader()
        { }

        #endregion Constructors

        #region Fields (1)

        private static ContainerCollection _ContainerCols = new ContainerCollection();

        #endregion Fields

        #region Properties (1)

        public static ContainerCollection Container
        {
            get { return _ContainerCols; }
        }

        #endregion Properties
    }
}
