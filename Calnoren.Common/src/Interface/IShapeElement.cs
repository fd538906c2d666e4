/*
 * Contract for an interactive drawn shape with identity, index and group fields. It has mouse
 * handlers that take float points, hit-testing against a rectangle, drawing onto a Graphics and
 * translation by an x/y offset. Elements are initialised from outside and report completion
 * through IsCreatedDone. They raise events when drawing or measuring finishes and when the enabled
 * flag changes, and InvokeDrawDone lets callers fire the draw-done path.
 */
using Calnoren.Common.Helper;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calnoren.Common.Interface
{
    public interface IShapeElement : System.ComponentModel.INotifyPropertyChanged,ICloneable
    {
        string ID { get; set; }
        int Index { get; set; }
        int GroupIndex { get; set; }
        string Name { get; set; }
        
        void OnMouseDown(PointF point);
        void OnMouseUp(PointF point);
        void OnMouseMove(PointF point);
        void OnMouseDoubleClick(PointF point);
        bool IsIntersect(RectangleF rect);
        /// <summary>
        /// 是否已激活
        /// </summary>
        bool IsEnabled { get; set; }
        void Draw(Graphics g);
        void Translate(float x, float y);
        bool IsShowing { get; set; }
        /// <summary>
        /// 在外部初始化
        /// </summary>
        void Initial();
        bool IsCreatedDone();
        void InvokeDrawDone();
        EnumHelper.ElementState State
        {
            get;
            set;
        }
        event IShapleElementActionDelegate OnDrawDone;
        event IShapleElementActionDelegate OnMeasureDone;
        event IShapleElementActionDelegate OnElementEnableChanged;
    }
}
