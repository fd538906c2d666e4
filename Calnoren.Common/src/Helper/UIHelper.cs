/*
 * Binds list data to WinForms combo boxes (a plain ComboBox, a ToolStripComboBox and a
 * DataGridView combo column) and defines event data that carries a header check state.
 */
using System;
using System.Windows.Forms;
namespace Calnoren.Common.Helper
{
    public static class UIHelper
    {
        /// <summary>
        /// 设置ComboBox
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="dataSource"></param>
        /// <param name="display"></param>
        /// <param name="value"></param>
        public static void SetCombo(ComboBox cbo, object dataSource, string display, string value)
        {
            // Clearing first makes a repeat call with the same data source object rebind the list,
            // since assigning the current source again changes nothing.
            cbo.DataSource = null;
            cbo.DataSource = dataSource;
            cbo.DisplayMember = display;
            // A blank value leaves ValueMember as it was.
            if (!string.IsNullOrWhiteSpace(value))
            {
                cbo.ValueMember = value;

            }
        }

        /// <summary>
        /// 设置ComboBox
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="dataSource"></param>
        /// <param name="display"></param>
        /// <param name="value"></param>
        public static void SetCombo(ToolStripComboBox cbo, object dataSource, string display, string value)
        {
            // Unlike the ComboBox overload, this one does not clear DataSource first.
            cbo.ComboBox.DataSource = dataSource;
            cbo.ComboBox.DisplayMember = display;
            if (!string.IsNullOrWhiteSpace(value))
            {
                cbo.ComboBox.ValueMember = value;

            }
        }

        /// <summary>
        /// 设置DataGridViewComboBoxColumn
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="dataSource"></param>
        /// <param name="display"></param>
        /// <param name="value"></param>
        public static void SetCombo(DataGridViewComboBoxColumn cbo, object dataSource, string display, string value)
        {
            cbo.DataSource = dataSource;
            cbo.DisplayMember = display;
            if (!string.IsNullOrWhiteSpace(value))
            {
                cbo.ValueMember = value;
            }
        }



    }
    /// <summary>
    /// Event data whose only content is a checked flag, false by default.
    /// </summary>
    public class DataGridViewCheckboxHeaderEventArgs : EventArgs
    {
        private bool checkedState = false;
        public bool CheckedState
        {
            get { return checkedState; }
            set { checkedState = value; }
        }
    }
}
