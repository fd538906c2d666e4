/*
 * A collection editor for warning sets of type T that adds an import button to the standard editor
 * form. The button reads a chosen CSV or text file line by line, has a new T parse each line
 * through GetWarningSet and keeps the sets that report success. When the owning object is an
 * IWarningSetCollection and at least one set was parsed, that collection is replaced and the open
 * form is pointed at the new list. The form's property grid shows help and hides its toolbar, and
 * IComplexDisplay items supply their own text.
 */
using Calnoren.Common.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Helper
{
    public class WarningSetsEditor<T> : CollectionEditor where T : IWarningSet, new()
    {
        public WarningSetsEditor(Type type) : base(type)
        {
        }

        protected override bool CanSelectMultipleInstances()
        {
            return false;
        }

        protected override Type CreateCollectionItemType()
        {
            return typeof(T);
        }

        /// <summary>
        /// Holds the form last built by CreateCollectionForm, so the import handler can refresh it.
        /// </summary>
        CollectionForm collectionForm = null;
        protected override CollectionForm CreateCollectionForm()
        {
            collectionForm = base.CreateCollectionForm();
            // Finds the internal property grid by the control name "propertyBrowser"; the grid
            // settings are applied only if it is found.
            Control propertyBrowser = StaticHelper.GetChildControlByName(collectionForm, "propertyBrowser");
            if (propertyBrowser != null)
            {
                PropertyGrid propertyGrid = propertyBrowser as PropertyGrid;
                if (propertyGrid != null)
                {
                    propertyGrid.HelpVisible = true;
                    propertyGrid.ToolbarVisible = false;
                }
            }
            //添加按钮，从csv导入
            var addSetBtn = StaticHelper.GetChildControlByName(collectionForm, "addButton");
            // The import button takes its size from the form's internal "addButton", found by
            // name, and is added to that button's parent container.
            var btnBase = addSetBtn as ButtonBase;

            Button importWarningSet = new Button();
            importWarningSet.Text = "导入报警";
            importWarningSet.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            importWarningSet.Size = btnBase.Size;
            // The handler runs on this editor instance, so it sees the current Context and the
            // saved form.
            importWarningSet.Click += ImportBtn_Click;

            btnBase.Parent.Controls.Add(importWarningSet);
            return collectionForm;
        }

        private void ImportBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // Context.Instance is the object that owns the collection being edited; any other
                // owner type makes the button do nothing.
                if (Context.Instance is IWarningSetCollection)
                {
                    var warningPoints = (Context.Instance as IWarningSetCollection);
                    // Import replaces the whole collection rather than appending to it. Cancelling
                    // the dialog, or a file without one valid line, keeps the existing sets.
                    var sets = GetWarningSets();
                    if (sets.Count > 0)
                    {
                        warningPoints.WarningSetCollection = sets;
                        // Giving the form the new collection as its EditValue makes its item list
                        // show the imported sets.
                        collectionForm.EditValue = warningPoints.WarningSetCollection;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from the dialog, reading or parsing are shown in a message box, and the
                // editor stays open.
                MessageBox.Show("导入警报信息异常\r\n" + ex.GetExceptionMessage());
            }

        }

        private List<IWarningSet> GetWarningSets()
        {
            List<IWarningSet> sets = new List<IWarningSet>();
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = "CSV文件;TXT文件|*.csv;*.txt|全部文件|*.*";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The file is read as UTF-8, one line at a time.
                using (StreamReader sr = new StreamReader(openFileDialog.FileName, Encoding.UTF8))
                {
                    while (!sr.EndOfStream)
                    {
                        var line = sr.ReadLine();
                        // A new T is created for each line, and only lines for which GetWarningSet
                        // returns true are kept.
                        var warningSet = new T();
                        var flag = warningSet.GetWarningSet(line);
                        if (flag)
                        {
                            sets.Add(warningSet);
                        }
                    }
                }
            }

            return sets;
        }

        protected override string GetDisplayText(object value)
        {
            if (value is IComplexDisplay)
            {
                // Items that implement IComplexDisplay build their own label for the editor's
                // list.
                return (value as IComplexDisplay).GetDisplayText();
            }
            return base.GetDisplayText(value);
        }
    }
}
