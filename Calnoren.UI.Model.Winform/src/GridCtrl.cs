/*
 * A small vertical grid toolbar whose toggle button, track bar and color button forward user
 * changes to caller-assigned Action callbacks. Toggle and track bar changes pass through private
 * properties that fire only when the new value differs from the cached field, while the color
 * fires after each confirmed dialog.
 */
namespace Calnoren.UI.Model.Winform;

public partial class GridCtrl : UserControl
{
    #region Fileds

    private bool isChecked = false;

    private int gridValue = 0;

    #endregion

    public GridCtrl()
    {
        InitializeComponent();
        // The callbacks are still unassigned here, so these lines only sync the cached fields with
        // the designer's starting values.
        IsChecked = chkShowGrid.Checked;
        GridValue = tbGridValue.Value;
    }

    #region Properties

    public Action<bool> IsShowGridChanged { get; set; }

    public Action<int> GridValueChanged { get; set; }

    public Action<Color> GridColorChanged { get; set; }


    private bool IsChecked
    {
        get => isChecked;
        set
        {
            // The callback runs before the field is stored, so a handler reading IsChecked still
            // sees the old value.
            if (isChecked != value)
                IsShowGridChanged?.Invoke(value);
            isChecked = value;
        }
    }

    private int GridValue
    {
        get => gridValue;
        set
        {
            if (gridValue != value)
                GridValueChanged?.Invoke(value);
            gridValue = value;
        }
    }

    #endregion

    #region Events

    private void chkShowGrid_CheckedChanged(object sender, EventArgs e)
    {
        IsChecked = chkShowGrid.Checked;
    }

    private void tbGridValue_ValueChanged(object sender, EventArgs e)
    {
        GridValue = tbGridValue.Value;
    }

    #endregion

    private void btnColor_Click(object sender, EventArgs e)
    {
        if (colorDialog1.ShowDialog() == DialogResult.OK)
        {
            btnColor.BackColor = colorDialog1.Color;
            GridColorChanged?.Invoke(btnColor.BackColor);
        }
    }
}
