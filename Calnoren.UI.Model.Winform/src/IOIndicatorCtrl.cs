/*
 * An on/off status lamp with a text label. IsOn drives a circle painted in plStatus and Desc
 * drives the label, and both marshal their update onto the UI thread when set from another thread.
 * A null IsOn means unknown: only the background is drawn and double-clicks are ignored.
 * Double-clicking either the lamp or the label raises OnIODoubleClick with the control's Name, its
 * current state and its Index.
 */
#region

using Calnoren.Common.Helper;

#endregion

namespace Calnoren.UI.Model.Winform;

public partial class IOIndicatorCtrl : UserControl
{
    public EnumHelper.IOType IOType { get; set; }
    public IOIndicatorCtrl()
    {
        InitializeComponent();
    }

    private bool? isON = null;

    public bool? IsOn
    {
        get => isON;
        set
        {
            var oldValue = isON;
            isON = value;
            // Only a real change repaints, so setting the same value twice does nothing.
            if (oldValue != isON)
            {
                RefreshStatus();
            }
        }
    }

    private void RefreshStatus()
    {
        // Invoke blocks the caller until the UI thread has run the call. The else branch only
        // invalidates, so the actual drawing happens later in plStatus_Paint.
        if (InvokeRequired)
            Invoke(new Action(() => RefreshStatus()));
        else
            plStatus.Invalidate();
    }

    private string desc = "";

    public string Desc
    {
        get => desc;
        set
        {
            desc = value;
            DisplayDesc();
        }
    }

    public int Index { get; set; }
    private void DisplayDesc()
    {
        if (InvokeRequired)
            Invoke(new Action(() => DisplayDesc()));
        else
            lblDesc.Text = Desc;
    }
    public IOIndicatorCtrl(bool _isOn, string _desc, int index=0,EnumHelper.IOType ioType=EnumHelper.IOType.INPUT)
    {
        InitializeComponent();
        // isON starts null, so a true or false here always counts as a change and triggers a
        // repaint.
        IsOn = _isOn;
        Desc = _desc;
        Index = index;
        IOType = ioType;
    }
    
    private readonly PointF[] regionBlink = new PointF[] { new (5, 10), new (10, 13), new (12, 7), new(10, 5) };
    /// <summary>
    /// 惨绿好看一点点
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void plStatus_Paint(object sender, PaintEventArgs e)
    {
        var panel= sender as Panel;
        var graphics = e.Graphics;
        graphics.Clear(SystemColors.Control);
        if (IsOn != null) {
            if ((bool)IsOn)
            {
                graphics.FillEllipse(Brushes.LightGreen, panel.ClientRectangle);
            }
            else {
                graphics.FillEllipse(Brushes.Gray, panel.ClientRectangle);
            }
            // The white highlight uses fixed pixel points, so unlike the ellipse it does not scale
            // with the panel's size.
            graphics.FillPolygon(Brushes.White, regionBlink);


        }

    }

    public event Action<string, bool,int> OnIODoubleClick;

    private void lblDesc_DoubleClick(object sender, EventArgs e)
    {
        if (IsOn != null)
            OnIODoubleClick?.Invoke(Name, (bool)IsOn,Index);
    }

    private void plStatus_DoubleClick(object sender, EventArgs e)
    {
        if (IsOn != null)
            OnIODoubleClick?.Invoke(Name, (bool)IsOn, Index);
    }
}
