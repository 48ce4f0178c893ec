/*
 * Reads two kinds of diagnostic XML files into static lists of records whose fields are all
 * strings. Constructing XMLParser loads a definition file. It fills GroupInfoList from each Group
 * element under FWDiagnostic, and subGroupInfoList from each Subgroup under those groups.
 * Constructing the nested DiagnosticResultParser loads a result file and fills one header record
 * plus lists of flat and child-bearing subgroup results. Both constructors write to static
 * properties rather than instance fields, so each construction replaces what earlier ones produced
 * for every reader, and the created objects carry no data. clearXmlDiag empties only the
 * definition lists, and all attribute values are kept as raw text with no conversion.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Agilent.Instrumentation.Framework.Core
{
    public class XMLParser
    {
        /// <summary>
        /// Static backing stores for the definition lists; they are null until the first XMLParser
        /// is constructed, and each later construction replaces them with new lists.
        /// </summary>
        private static List<XMLsubGroupInfo> subGroupInfos;
        private static List<XMLGroupInfo> groupInfoList;

        #region Properties

        public static List<XMLsubGroupInfo> subGroupInfoList
        {
            get { return XMLParser.subGroupInfos; }
            set { XMLParser.subGroupInfos = value; }
        }

        public static List<XMLGroupInfo> GroupInfoList
        {
            get { return XMLParser.groupInfoList; }
            set { XMLParser.groupInfoList = value; }
        }


        #endregion

        #region Class


        /// <summary>
        /// Holds one Subgroup definition element; every field is the raw attribute text, and the
        /// optional property holds the element's option attribute.
        /// </summary>
        public class XMLsubGroupInfo
        {
            string sub_group_id;
            string _name;
            string _optional;
            string _dependancy;
            string _parameter;
            string _runTime;
            string _source;
            string _category;

            #region Properties

            public string subGroupID
            {
                get { return this.sub_group_id; }
                set { this.sub_group_id = value; }
            }

            public string name
            {
                get { return this._name; }
                set { this._name = value; }
            }

            public string optional
            {
                get { return this._optional; }
                set { this._optional = value; }
            }

            public string dependancy
            {
                get { return this._dependancy; }
                set { this._dependancy = value; }
            }

            public string parameter
            {
                get { return this._parameter; }
                set { this._parameter = value; }
            }

            public string runTime
            {
                get { return this._runTime; }
                set { this._runTime = value; }
            }

            public string source
            {
                get { return this._source; }
                set { this._source = value; }
            }

            public string category
            {
                get { return this._category; }
                set { this._category = value; }
            }

            #endregion
        }


        /// <summary>
        /// Holds one Group definition element: the raw text of its type, ID, option and test
        /// attributes.
        /// </summary>
        public class XMLGroupInfo
        {
            string _type;
            string _groupID;
            string _option;
            string _test;

            #region Properties

            public string type
            {
                get { return this._type; }
                set { this._type = value; }
            }

            public string groupID
            {
                get { return this._groupID; }
                set { this._groupID = value; }
            }

            public string option
            {
                get { return this._option; }
                set { this._option = value; }
            }

            public string test
            {
                get { return this._test; }
                set { this._test = value; }
            }
            #endregion

        }

      #endregion

        /// <summary>
        /// Loads filePath and rebuilds both static definition lists; the instance stores nothing
        /// itself, so the object is only useful for this side effect. Nothing here catches
        /// exceptions, unlike DiagnosticResultParser, so load and attribute errors reach the
        /// caller.
        /// </summary>
        public XMLParser(string filePath)
        {
            #region Parsing ComponentDiagFWInfo
            
            XmlDocument doc = new XmlDocument();
            // A null resolver means no external DTDs or entities are fetched while the document
            // loads.
            doc.XmlResolver = null;
            // Load throws for a missing file or malformed XML before either list is reassigned, so
            // in that case the previous static lists stay as they were.
            doc.Load(filePath);
            // The descendant axes match Group elements at any depth below any FWDiagnostic
            // element, including groups nested inside other groups; results come in document
            // order, so list order follows file order.
            XmlNodeList mytreeNodeList = doc.SelectNodes("//FWDiagnostic//Group");

            XmlNode node;
            string type, groupID, option, test;

            XMLGroupInfo xmlGroupInfo;
            // A new list replaces the old one rather than clearing it, so a reference taken
            // earlier keeps the previous contents; capacity is preset to the match count.
            GroupInfoList = new List<XMLGroupInfo>(mytreeNodeList.Count);
            foreach (XmlNode tNode in mytreeNodeList)
            {
                node = tNode;
                // All four attributes are required: the indexer returns null for a missing one, so
                // reading Value throws NullReferenceException. The constructor then stops, with
                // GroupInfoList holding only the groups read so far and subGroupInfoList still
                // holding the previous load's data.
                type = node.Attributes["type"].Value;
                groupID = node.Attributes["ID"].Value;
                option = node.Attributes["option"].Value;
                test = node.Attributes["test"].Value;

                xmlGroupInfo = new XMLGroupInfo
                {
                    type = type,
                    groupID = groupID,
                    option = option,
                    test = test
                };
                GroupInfoList.Add(xmlGroupInfo);
            }

            // Selects Subgroup descendants of any Group. A subgroup under nested groups still
            // appears once, since an XPath node-set has no duplicates. The parent group's ID is
            // not stored, so which group a subgroup came from is not kept in the list.
            XmlNodeList mytreeNodeList1 = doc.SelectNodes("//FWDiagnostic//Group//Subgroup");
            subGroupInfoList = new List<XMLsubGroupInfo>(mytreeNodeList1.Count);
            foreach (XmlNode tNode in mytreeNodeList1)
            {
                node = tNode;
                // All eight attributes are required in the same way as for groups; the XML
                // attribute named option is the one stored in the optional property.
                string sub_group_id = node.Attributes["ID"].Value;
                string name = node.Attributes["name"].Value;
                string optional = node.Attributes["option"].Value;
                string dependancy = node.Attributes["dependancy"].Value;
                string parameter = node.Attributes["parameter"].Value;
                string runTime = node.Attributes["runTime"].Value;
                string source = node.Attributes["source"].Value;
                string category = node.Attributes["category"].Value;

                // The record is built only after all eight reads succeed, so a half-filled
                // subgroup is never added to the list.
                XMLsubGroupInfo xmlSubGroupInfo = new XMLsubGroupInfo
                {
                    subGroupID = sub_group_id
                    , name = name
                    , optional = optional
                    , dependancy = dependancy
                    , parameter = parameter
                    , runTime = runTime
                    , source = source
                    , category = category
                };

                subGroupInfoList.Add(xmlSubGroupInfo);
            }

            #endregion
        }

        /// <summary>
        /// This static method is created to clear blinded xml diag objects
        /// </summary>
        public static void clearXmlDiag()
        {
            // The null checks cover calls made before any XMLParser was constructed. Clear keeps
            // the same list objects, so references already handed out see them empty, whereas a
            // reload swaps in new lists.
            if (GroupInfoList != null)
            {
                GroupInfoList.Clear();
            }

            if (subGroupInfoList != null)
            {
                subGroupInfoList.Clear();
            }
        }

        #region Diagnostics Result XML Parser

        /// <summary>
        /// ContainerFW Diagnostics Result XML Parser Class
        /// </summary>
        public class DiagnosticResultParser
        {
            #region Variables

            //diagnostic resultt information
            static List<XMLResultSubGroupInfo> resultSubGroupInfoList;
            /// <summary>
            /// Static stores shared by every DiagnosticResultParser; each parse reassigns them,
            /// except the child list, which is reassigned only when a child-bearing Subgroup is
            /// found.
            /// </summary>
            static List<XMLResultSubGroupChildInfo> resultSubGroupChildInfoList;
            static List<XMLResultSubGroupWChildInfo> resultSubGroupWChildInfoList;
            static List<XmlResultHeaderInfo> resultHeaderInfoList;

            #endregion

            #region Properties

            public static List<XMLResultSubGroupInfo> ResultSubGroupInfoList
            {
                get { return DiagnosticResultParser.resultSubGroupInfoList; }
                set { DiagnosticResultParser.resultSubGroupInfoList = value; }
            }

            public static List<XMLResultSubGroupChildInfo> ResultSubGroupChildInfoList
            {
                get { return DiagnosticResultParser.resultSubGroupChildInfoList; }
                set { DiagnosticResultParser.resultSubGroupChildInfoList = value; }
            }


            public static List<XMLResultSubGroupWChildInfo> ResultSubGroupWChildInfoList
            {
                get { return DiagnosticResultParser.resultSubGroupWChildInfoList; }
                set { DiagnosticResultParser.resultSubGroupWChildInfoList = value; }
            }

            public static List<XmlResultHeaderInfo> ResultHeaderInfoList
            {
                get { return DiagnosticResultParser.resultHeaderInfoList; }
                set { DiagnosticResultParser.resultHeaderInfoList = value; }
            }

            #endregion

            #region Class

            /// <summary>
            /// Xml Result Header Info Class
            /// </summary>
            public class XmlResultHeaderInfo
            {
                /// <summary>
                /// Holds the raw header attributes of the FWDiagResult element; any attribute
                /// absent from the file is stored as an empty string, not null.
                /// </summary>
                string _start_time;
                string _end_time;
                string _fpga_ACQ_version;
                string _fpga_main_version;
                string _motor_version;
                string _firmware_version;
                string _instrument_name;
                string _ariaMX_serial_num;
                string _thermal_serial_num;
                string _model_number;
                string _manufacturer;
                string _version;
                string _product;
                

                public string start_time
                {
                    get { return this._start_time; }
                    set { this._start_time = value; }
                }

                public string end_time
                {
                    get { return this._end_time; }
                    set { this._end_time = value; }
                }

                public string fpga_ACQ_version
                {
                    get { return this._fpga_ACQ_version; }
                    set { this._fpga_ACQ_version = value; }
                }

                public string fpga_main_version
                {
                    get { return this._fpga_main_version; }
                    set { this._fpga_main_version = value; }
                }

                public string motor_version
                {
                    get { return this._motor_version; }
                    set { this._motor_version = value; }
                }

                public string firmware_version
                {
                    get { return this._firmware_version; }
                    set { this._firmware_version = value; }
                }

                public string model_number
                {
                    get { return this._model_number; }
                    set { this._model_number = value; }
                }

                public string manufacturer
                {
                    get { return this._manufacturer; }
                    set { this._manufacturer = value; }
                }

                public string version
                {
                    get { return this._version; }
                    set { this._version = value; }
                }

                public string product
                {
                    get { return this._product; }
                    set { this._product = value; }
                }

                public string instrument_name
                {
                    get { return this._instrument_name; }
                    set { this._instrument_name = value; }
                }

                public string ariaMX_serial_num
                {
                    get { return this._ariaMX_serial_num; }
                    set { this._ariaMX_serial_num = value; }
                }
                public string thermal_serial_num
                {
                    get { return this._thermal_serial_num; }
                    set { this._thermal_serial_num = value; }
                }

            }

            /// <summary>
            /// Xml Result SubGroup Parameters Info Class
            /// </summary>
            public class XMLResultSubGroupInfo
            {
                /// <summary>
                /// Holds the result of a Subgroup element that has no child nodes, with every value
                /// taken unconverted from that element's own attributes.
                /// </summary>
                string _result_file_path;
                string _result_description;
                string _result_id;
                string _name;
                string _subgroup_id;
                string _rundate;

                public string result_file_path
                {
                    get { return this._result_file_path; }
                    set { this._result_file_path = value; }
                }

                public string result_description
                {
                    get { return this._result_description; }
                    set { this._result_description = value; }
                }

                public string result_id
                {
                    get { return this._result_id; }
                    set { this._result_id = value; }
                }

                public string name
                {
                    get { return this._name; }
                    set { this._name = value; }
                }

                public string subgroup_id
                {
                    get { return this._subgroup_id; }
                    set { this._subgroup_id = value; }
                }

                public string rundate
                {
                    get { return this._rundate; }
                    set { this._rundate = value; }
                }

            }

            /// <summary>
            /// Xml Result SubGroup With Channel Parameters Info Class
            /// </summary>
            public class XMLResultSubGroupWChildInfo
            {
                /// <summary>
                /// Holds a Subgroup element that has child nodes: only its name and ID come from
                /// the element itself, and the per-child results live in catridges.
                /// </summary>
                string _name;
                string _subgroup_id;
                /// <summary>
                /// Refers to the same list object that ResultSubGroupChildInfoList held while this
                /// subgroup was parsed. For the last such subgroup in a file, the static property
                /// and this field are one list, and a change through either shows in both.
                /// </summary>
                List<XMLResultSubGroupChildInfo> _catridges;

                public string name
                {
                    get { return this._name; }
                    set { this._name = value; }
                }

                public string subgroup_id
                {
                    get { return this._subgroup_id; }
                    set { this._subgroup_id = value; }
                }

                public List<XMLResultSubGroupChildInfo> catridges
                {
                    get { return this._catridges; }
                    set { this._catridges = value; }
                }

            }

            /// <summary>
            /// Xml Result SubGroup Child Parameters Info Class
            /// e.g : read hello test for channel 0
            /// </summary>
            public class XMLResultSubGroupChildInfo
            {
                /// <summary>
                /// Holds one child node of a child-bearing Subgroup; catridge_id comes from the
                /// catID attribute and cartridge_selected from isSelected, both as unconverted
                /// strings.
                /// </summary>
                string _result_file_path;
                string _result_description;
                string _result_id;
                string _catridge_id;
                string _cartridge_selected;
                string _rundate;


                public string result_file_path
                {
                    get { return this._result_file_path; }
                    set { this._result_file_path = value; }
                }

                public string result_description
                {
                    get { return this._result_description; }
                    set { this._result_description = value; }
                }

                public string result_id
                {
                    get { return this._result_id; }
                    set { this._result_id = value; }
                }

                public string catridge_id
                {
                    get { return this._catridge_id; }
                    set { this._catridge_id = value; }
                }

                public string cartridge_selected
                {
                    get { return this._cartridge_selected; }
                    set { this._cartridge_selected = value; }
                }

                public string rundate
                {
                    get { return this._rundate; }
                    set { this._rundate = value; }
                }

            }

            #endregion

            #region DiagnosticResultParser Constructor

            /// <summary>
            /// ContainerFW Diagnostics Result XML Parser Class Constructor
            /// </summary>
            /// <param name="file_path">path to diagnostics result xml file</param>
            public DiagnosticResultParser(string file_path)
            {
                // Every failure inside the try, including a missing file or malformed XML, is
                // reported to HandleException.Process and the constructor returns normally. The
                // static lists may then hold a mix of new, partial and previous data.
                try
                {
                    // The string.Empty defaults mean a header attribute missing from the file ends
                    // up as an empty string in the header record.
                    String end_time = string.Empty;
                    String start_time = string.Empty;
                    String firmware_version = string.Empty;
                    String fpga_ACQ_version = string.Empty;
                    String fpga_main_version = string.Empty;
                    String motor_version = string.Empty;
                    String instrument_name = string.Empty;
                    String ariaMX_serial_num = string.Empty;
                    String thermal_serial_num = string.Empty;
                    String model_number = string.Empty;
                    String manufacturer = string.Empty;
                    String version = string.Empty;
                    String product = string.Empty;

                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.Load(file_path);
                    // Only the first FWDiagResult element in document order supplies the header
                    // attributes.
                    XmlNode node = xDoc.SelectSingleNode(@"//FWDiagResult");

                    // Capacity is 1 because a single header record is added per parse.
                    ResultHeaderInfoList = new List<XmlResultHeaderInfo>(1);
                    // Each attribute is read only when CXML.ContainAttribute returns true;
                    // otherwise the empty default stays. Attribute names differ from the property
                    // names, e.g. fwversion feeds firmware_version and modelnum feeds
                    // model_number.
                    if (CXML.ContainAttribute(node, "startTime")) { start_time = node.Attributes["startTime"].Value; }
                    if (CXML.ContainAttribute(node, "endTime")) { end_time = node.Attributes["endTime"].Value; }
                    if (CXML.ContainAttribute(node, "fpgaACQversion")) { fpga_ACQ_version = node.Attributes["fpgaACQversion"].Value; }
                    if (CXML.ContainAttribute(node, "fpgaMainversion")) { fpga_main_version = node.Attributes["fpgaMainversion"].Value; }
                    if (CXML.ContainAttribute(node, "motorversion")) { motor_version = node.Attributes["motorversion"].Value; }
                    if (CXML.ContainAttribute(node, "fwversion")) { firmware_version = node.Attributes["fwversion"].Value; }
                    if (CXML.ContainAttribute(node, "instrumentName")) { instrument_name = node.Attributes["instrumentName"].Value; }
                    if (CXML.ContainAttribute(node, "ariaMxSerialNum")) { ariaMX_serial_num = node.Attributes["ariaMxSerialNum"].Value; }
                    if (CXML.ContainAttribute(node, "thermalSerialNum")) { thermal_serial_num = node.Attributes["thermalSerialNum"].Value; }
                    if (CXML.ContainAttribute(node, "modelnum")) { model_number = node.Attributes["modelnum"].Value; }
                    if (CXML.ContainAttribute(node, "manufacturer")) { manufacturer = node.Attributes["manufacturer"].Value; }
                    if (CXML.ContainAttribute(node, "version")) { version = node.Attributes["version"].Value; }
                    if (CXML.ContainAttribute(node, "product")) { product = node.Attributes["product"].Value; }

                    XmlResultHeaderInfo xmlResultHeaderInfo = new XmlResultHeaderInfo
                    {
                        start_time = start_time,
                        end_time = end_time,
                        fpga_ACQ_version = fpga_ACQ_version,
                        fpga_main_version = fpga_main_version,
                        motor_version = motor_version,
                        firmware_version = firmware_version,
                        instrument_name = instrument_name,
                        ariaMX_serial_num = ariaMX_serial_num,
                        thermal_serial_num = thermal_serial_num,
                        model_number = model_number,
                        manufacturer = manufacturer,
                        version = version,
                        product = product
                    };

                    ResultHeaderInfoList.Add(xmlResultHeaderInfo);

                    // Matches Subgroup elements at any depth under FWDiagResult. A Subgroup nested
                    // inside another Subgroup is therefore handled twice: once as a child record
                    // of its parent and once on its own.
                    XmlNodeList mytreeNodeList = xDoc.SelectNodes(@"//FWDiagResult//Subgroup");
                    // Both lists are created fresh for each parse, unlike
                    // ResultSubGroupChildInfoList, which keeps its old value when the file has no
                    // child-bearing subgroup.
                    ResultSubGroupInfoList = new List<DiagnosticResultParser.XMLResultSubGroupInfo>();
                    ResultSubGroupWChildInfoList = new List<DiagnosticResultParser.XMLResultSubGroupWChildInfo>();

                    foreach (XmlNode tNode in mytreeNodeList)
                    {
                        node = tNode;
                        // HasChildNodes counts any child node, such as text or comments, not only
                        // elements, so a Subgroup that holds only text is handled as the
                        // child-bearing kind.
                        if (!node.HasChildNodes)
                        {
                            // For a flat subgroup the result values come straight from the
                            // Subgroup's own attributes, each defaulting to an empty string when
                            // ContainAttribute is false.
                            String item_name = string.Empty;
                            String item_id = string.Empty;
                            String rundate = string.Empty;
                            String result_file_path = string.Empty;
                            String result_description = string.Empty;
                            String result_id = string.Empty;

                            if (CXML.ContainAttribute(node, "resultFilePath")) { result_file_path = node.Attributes["resultFilePath"].Value; }

                            if (CXML.ContainAttribute(node, "resultDescription")) { result_description = node.Attributes["resultDescription"].Value; }

                            if (CXML.ContainAttribute(node, "resultID")) { result_id = node.Attributes["resultID"].Value; }

                            if (CXML.ContainAttribute(node, "name")) { item_name = node.Attributes["name"].Value; }

                            if (CXML.ContainAttribute(node, "ID")) { item_id = node.Attributes["ID"].Value; }

                            if (CXML.ContainAttribute(node, "runDate")) { rundate = node.Attributes["runDate"].Value; }

                            XMLResultSubGroupInfo xmlResultSubGroupInfo = new XMLResultSubGroupInfo
                            {
                                result_file_path = result_file_path,
                                result_description = result_description,
                                result_id = result_id,
                                name = item_name,
                                subgroup_id = item_id,
                                rundate = rundate
                            };

                            ResultSubGroupInfoList.Add(xmlResultSubGroupInfo);
                        }
                        else
                        {
                            String item_name = string.Empty;
                            String item_id = string.Empty;
                            String rundate = string.Empty;
                            String result_file_path = string.Empty;
                            String result_description = string.Empty;
                            String result_id = string.Empty;
                            String catidge_id = string.Empty;
                            String cartridge_selected = string.Empty;

                            // Only name and ID are read from a child-bearing Subgroup;
                            // resultFilePath, resultID or runDate on the Subgroup itself are
                            // ignored, because those values are taken from its children.
                            if (CXML.ContainAttribute(node, "name")) { item_name = node.Attributes["name"].Value; }

                            if (CXML.ContainAttribute(node, "ID")) { item_id = node.Attributes["ID"].Value; }





                            XmlNodeList catridgeNodeList = node.ChildNodes;

                            // A fresh list for each child-bearing Subgroup is needed because this
                            // object becomes that subgroup's catridges; reusing one list would
                            // make every subgroup share all children. After the outer loop the
                            // static property is left on the last subgroup's list.
                            ResultSubGroupChildInfoList = new List<DiagnosticResultParser.XMLResultSubGroupChildInfo>();

                            // Every child node, whatever its kind, yields one record, in document
                            // order.
                            foreach (XmlNode catridgeNode in catridgeNodeList)
                            {
                                // The variables are declared outside this loop, so they are reset
                                // for each child. Without the reset, a child lacking runDate would
                                // inherit the previous child's value: child 0 with a runDate
                                // followed by child 1 without one would give child 1 the same
                                // date.
                                rundate = string.Empty;
                                result_file_path = string.Empty;
                                result_description = string.Empty;
                                result_id = string.Empty;
                                catidge_id = string.Empty;
                                cartridge_selected = string.Empty;

                                if (CXML.ContainAttribute(catridgeNode, "resultFilePath")) { result_file_path = catridgeNode.Attributes["resultFilePath"].Value; }

                                if (CXML.ContainAttribute(catridgeNode, "resultDescription")) { result_description = catridgeNode.Attributes["resultDescription"].Value; }

                                if (CXML.ContainAttribute(catridgeNode, "resultID")) { result_id = catridgeNode.Attributes["resultID"].Value; }

                                if (CXML.ContainAttribute(catridgeNode, "catID")) { catidge_id = catridgeNode.Attributes["catID"].Value; }

                                if (CXML.ContainAttribute(catridgeNode, "isSelected")) { cartridge_selected = catridgeNode.Attributes["isSelected"].Value; }

                                if (CXML.ContainAttribute(catridgeNode, "runDate")) { rundate = catridgeNode.Attributes["runDate"].Value; }

                                XMLResultSubGroupChildInfo xmlResultSubGroupChildInfo = new XMLResultSubGroupChildInfo
                                {
                                    result_file_path = result_file_path,
                                    result_description = result_description,
                                    result_id = result_id,
                                    catridge_id = catidge_id,
                                    cartridge_selected = cartridge_selected,
                                    rundate = rundate
                                };

                                ResultSubGroupChildInfoList.Add(xmlResultSubGroupChildInfo);

                            }


                            XMLResultSubGroupWChildInfo xMLResultSubGroupWChildInfo = new XMLResultSubGroupWChildInfo
                            {
                                name = item_name,
                                subgroup_id = item_id,
                                catridges = ResultSubGroupChildInfoList
                            };

                            // The wrapper is added after its children are read, so this list
                            // follows the document order of child-bearing subgroups, kept apart
                            // from the flat list's order.
                            ResultSubGroupWChildInfoList.Add(xMLResultSubGroupWChildInfo);


                        }


                    }





                }
                catch (Exception ex)
                {
                    // Only a message prefixed with file and method names reaches the handler; the
                    // exception object and its stack trace are not passed on.
                    Core.Exceptions.HandleException.Process("Error on XMLParser.cs - DiagnosticResultParser() : " + ex.Message);
                }

            }

            #endregion
        }

        #endregion

    }
}
