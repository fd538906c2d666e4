namespace Calnoren.UI.Model.Winform;

partial class GridCtrl
{
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
        chkShowGrid = new CheckBox();
        tbGridValue = new TrackBar();
        panel1 = new Panel();
        colorDialog1 = new ColorDialog();
        btnColor = new Button();
        ((System.ComponentModel.ISupportInitialize)tbGridValue).BeginInit();
        panel1.SuspendLayout();
        SuspendLayout();
        // 
        // chkShowGrid
        // 
        chkShowGrid.Appearance = Appearance.Button;
        chkShowGrid.BackgroundImage = Properties.Resources.grid;
        chkShowGrid.BackgroundImageLayout = ImageLayout.Stretch;
        chkShowGrid.Dock = DockStyle.Top;
        chkShowGrid.Location = new Point(0, 0);
        chkShowGrid.Name = "chkShowGrid";
        chkShowGrid.Size = new Size(32, 30);
        chkShowGrid.TabIndex = 0;
        chkShowGrid.UseVisualStyleBackColor = true;
        chkShowGrid.CheckedChanged += chkShowGrid_CheckedChanged;
        // 
        // tbGridValue
        // 
        tbGridValue.AutoSize = false;
        tbGridValue.Dock = DockStyle.Bottom;
        tbGridValue.Location = new Point(0, 21);
        tbGridValue.Name = "tbGridValue";
        tbGridValue.Orientation = Orientation.Vertical;
        tbGridValue.Size = new Size(32, 121);
        tbGridValue.TabIndex = 1;
        tbGridValue.TickStyle = TickStyle.Both;
        tbGridValue.ValueChanged += tbGridValue_ValueChanged;
        // 
        // panel1
        // 
        panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        panel1.Controls.Add(chkShowGrid);
        panel1.Controls.Add(tbGridValue);
        panel1.Location = new Point(1, 1);
        panel1.Name = "panel1";
        panel1.Size = new Size(32, 142);
        panel1.TabIndex = 2;
        // 
        // btnColor
        // 
        btnColor.BackColor = Color.Red;
        btnColor.Location = new Point(4, 150);
        btnColor.Name = "btnColor";
        btnColor.Size = new Size(25, 23);
        btnColor.TabIndex = 3;
        btnColor.Text = "    ";
        btnColor.UseVisualStyleBackColor = false;
        btnColor.Click += btnColor_Click;
        // 
        // GridCtrl
        // 
        AutoScaleMode = AutoScaleMode.Inherit;
        Controls.Add(btnColor);
        Controls.Add(panel1);
        Font = new Font("Tahoma", 11F, FontStyle.Regular, GraphicsUnit.World, 134);
        Name = "GridCtrl";
        Size = new Size(32, 192);
        ((System.ComponentModel.ISupportInitialize)tbGridValue).EndInit();
        panel1.ResumeLayout(false);
        ResumeLayout(false);
    }

    #endregion

    private CheckBox chkShowGrid;
    private TrackBar tbGridValue;
    private Panel panel1;
    private ColorDialog colorDialog1;
    private Button btnColor;
}
