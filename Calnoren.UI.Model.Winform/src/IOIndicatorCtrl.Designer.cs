namespace Calnoren.UI.Model.Winform;

partial class IOIndicatorCtrl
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
        plStatus = new Panel();
        lblDesc = new Label();
        SuspendLayout();
        // 
        // plStatus
        // 
        plStatus.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
        plStatus.Location = new Point(0, 0);
        plStatus.Margin = new Padding(4, 4, 4, 4);
        plStatus.Name = "plStatus";
        plStatus.Size = new Size(28, 34);
        plStatus.TabIndex = 0;
        plStatus.Paint += plStatus_Paint;
        plStatus.DoubleClick += plStatus_DoubleClick;
        // 
        // lblDesc
        // 
        lblDesc.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lblDesc.AutoSize = true;
        lblDesc.Font = new Font("Tahoma", 11F, FontStyle.Regular, GraphicsUnit.World);
        lblDesc.Location = new Point(35, 13);
        lblDesc.Margin = new Padding(4, 0, 4, 0);
        lblDesc.Name = "lblDesc";
        lblDesc.Size = new Size(31, 13);
        lblDesc.TabIndex = 1;
        lblDesc.Text = "XXXX";
        lblDesc.TextAlign = ContentAlignment.MiddleLeft;
        lblDesc.DoubleClick += lblDesc_DoubleClick;
        // 
        // IOIndicatorCtrl
        // 
        AutoScaleDimensions = new SizeF(7F, 17F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(lblDesc);
        Controls.Add(plStatus);
        Cursor = Cursors.Hand;
        Margin = new Padding(4, 4, 4, 4);
        Name = "IOIndicatorCtrl";
        Size = new Size(138, 34);
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

    private Panel plStatus;
    private Label lblDesc;
}
