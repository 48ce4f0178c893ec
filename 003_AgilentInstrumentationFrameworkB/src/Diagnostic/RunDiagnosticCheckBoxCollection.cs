/*
 * Holds the child rows of one diagnostic group and pushes tick, enabled and dependency state down
 * through them recursively, since any child with slaves owns another collection of this type.
 * Check and EnabledChkBox skip children marked MustRun or DependancyItem but still descend into
 * their subgroups, while DependancyItem reaches every child. The other members look only at direct
 * children: tick summaries, ticked IDs, and lookups by ID, displayed text or index.
 */
using System;
using System.Collections.Generic;

namespace Agilent.Instrumentation.Framework.Bluejay.Diagnostic
{
    /// <summary>
    /// A group of RunDiagnostic checkboxes.
    /// </summary>
    internal class RunDiagnosticCheckBoxCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// These fields record the last value pushed down; they are not recomputed from the
        /// children.
        /// </summary>
        private bool check = false;
        private bool enabled = true;
        private bool dependancy = false;

           /// <summary>
           /// Default class constructor.
           /// </summary>
        public RunDiagnosticCheckBoxCollection()
        {
        }

        /// <summary>
        /// Add RunDiagnosticCheckBox to the list
        /// </summary>
        /// <param name="checkBox"></param>
        public void Add(RunDiagnosticCheckBox checkBox)
        {
            // No duplicate or null check is made, so the same box can be added twice.
            InnerList.Add(checkBox);
        }

        public void Add(RunDiagnosticCheckBox[] RDChkBox)
        {
            foreach (RunDiagnosticCheckBox item in RDChkBox)
            {
                InnerList.Add(item);
            }
        }

        public void Remove(RunDiagnosticCheckBox RDChkBox)
        {
            // Removes only the first occurrence, and does nothing if the box is absent.
            InnerList.Remove(RDChkBox);
        }

        public bool Check
        {
            get
            {
                return check;
            }

            set
            {
                check = value;
                if (InnerList.Count > 0)
                {
                    foreach (RunDiagnosticCheckBox rdChkBox in InnerList)
                    {
                        // Each assignment runs the child's Check setter, which reloads its image
                        // and raises its CheckChanged.
                        if (!rdChkBox.MustRun && !rdChkBox.DependancyItem)
                        {
                            rdChkBox.Check = check;
                        }

                        // A skipped MustRun or dependency child still passes the value on to its
                        // own children.
                        if (rdChkBox.HasSlave)
                            rdChkBox.RDCheckBoxCollection.Check = check;
                    }
                }
            }
        }

        public bool DependancyItem
        {
            get
            {
                return dependancy;
            }

            set
            {
                dependancy = value;
                if (InnerList.Count > 0)
                {
                    foreach (RunDiagnosticCheckBox rdChkBox in InnerList)
                    {
                        // Applied to every child without exception, so later Check and
                        // EnabledChkBox cascades will skip these children.
                        rdChkBox.DependancyItem = dependancy;
                        if (rdChkBox.HasSlave)
                            rdChkBox.RDCheckBoxCollection.DependancyItem = dependancy;
                    }
                }
            }
        }

        public bool EnabledChkBox
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
                if (InnerList.Count > 0)
                {
                    foreach (RunDiagnosticCheckBox rdChkBox in InnerList)
                    {
                        if (!rdChkBox.MustRun && !rdChkBox.DependancyItem)
                        {
                            // Runs the child's setter, which recolours its text and reloads its
                            // tick image.
                            rdChkBox.EnabledChkBox = enabled;
                        }

                        if (rdChkBox.HasSlave)
                            rdChkBox.RDCheckBoxCollection.EnabledChkBox = enabled;
                    }
                }
            }
        }

        /// <summary>
        /// Check Item to be Checked if any of its child is checked
        /// </summary>
        public bool ChildChecked
        {
            get
            {
                // Stops at the first ticked child; returns false for an empty collection.
                foreach (RunDiagnosticCheckBox checkBox in InnerList)
                {
                    if (checkBox.Check)
                        return true;
                }
                return false;
            }
             
        }

        /// <summary>
        /// Check Item to be Checked if all of its child is checked
        /// </summary>
        public bool AllChildChecked
        {
            get
            {
                // Returns true for an empty collection, since no child is unticked.
                foreach (RunDiagnosticCheckBox checkBox in InnerList)
                {
                    if (!checkBox.Check)
                        return false;
                }
                return true;
            }
        }

        public void getSubGroupID(string group_id, ref List<string> SubGroupID)
        {
            // Appends the IDs of ticked direct children only. The list is not cleared first, so
            // repeated calls add duplicates.
            foreach (RunDiagnosticCheckBox checkBox in InnerList)
            {
                if (checkBox.Check)
                {
                    SubGroupID.Add(checkBox.ID);
                }
            }
        }

        /// <summary>
        /// Gets the number of check boxes in the collection.
        /// </summary>
        public int CheckBoxCount
        {
            get { return InnerList.Count; }
        }

        /// <summary>
        /// Get index
        /// </summary>
        /// <param name="RDChkBox"></param>
        /// <returns></returns>
        public int IndexOf(RunDiagnosticCheckBox RDChkBox)
        {
            return InnerList.IndexOf(RDChkBox);
        }

        /// <summary>
        /// Get index
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int IndexOf(string id)
        {
            // Returns the index of the first child with the given ID, or -1 if none matches.
            foreach (RunDiagnosticCheckBox item in InnerList)
            {
                if (item.ID == id) 
                {
                    return InnerList.IndexOf(item);
                }
                
            }
            return -1;
        }

        /// <summary>
        /// Get check box by text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public RunDiagnosticCheckBox this[string text]
        {
            get 
            {
                foreach(RunDiagnosticCheckBox item in InnerList)
                {
                    // Compares against the displayed MainText, which for an expandable group
                    // includes the "[+] " prefix; returns null when nothing matches.
                    if(item.MainText == text)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Get check box by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public RunDiagnosticCheckBox this[int index]
        {
            get
            {
                // -1 maps to null so the result of IndexOf(string) can be passed straight in;
                // other out-of-range indexes throw ArgumentOutOfRangeException.
                if (index == -1)
                {
                    return null;
                }
                return (RunDiagnosticCheckBox)List[index];
            }
        }
    }
}
