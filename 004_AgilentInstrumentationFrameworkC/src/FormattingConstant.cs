/*
 * Defines the fixed strings used to name the parts of the form XML: the file extensions for dialog
 * and style files, and the names of the elements and attributes for type, body, layer, name, size,
 * style and handler. Each value is held in a read-only field and is exposed through a getter that
 * only returns it, so every instance gives back the same strings.
 */
namespace Agilent.Instrumentation.Framework.Core
{
    internal class FormattingConstant
    {
        private readonly string strFileExtension = ".xml";

        private readonly string strMainDlg = ".dlg";
        private readonly string strDlgStyle = ".style";

        private readonly string strObjectType = "type";
        private readonly string strBodyAsObject = "body";
        private readonly string strLayerAsObject = "layer";

        private readonly string strObjectName = "name";
        private readonly string strObjectSize = "size";
        private readonly string strObjectStyle = "style";
        private readonly string strObjectHandler = "handler";

        public FormattingConstant() { }

        public string FileExtension { get { return this.strFileExtension; } }

        public string MainDlgExtension { get { return this.strMainDlg; } }
        public string DlgStyleExtension { get { return this.strDlgStyle; } }

        public string ObjectType { get { return this.strObjectType; } }
        public string BodyAsObject { get { return this.strBodyAsObject; } }
        public string LayerAsObject { get { return this.strLayerAsObject; } }

        public string ObjectName { get { return this.strObjectName; } }
        public string ObjectSize { get { return this.strObjectSize; } }
        public string ObjectStyle { get { return this.strObjectStyle; } }
        /// <summary>
        /// Returns the "handler" attribute name, which matches the name Loader reads when it wires
        /// a control to its handler.
        /// </summary>
        public string ObjectHandle { get { return this.strObjectHandler; } }
    }
}
