/*
 * Lets an SVG image be recoloured from XAML. It binds every filled shape's brush to the control's
 * Fill property and every outlined shape's pen to Stroke. The bindings are set in
 * OnSettingsChanged after the base class has rebuilt the drawing, so later changes to Fill or
 * Stroke repaint the shapes without reloading the SVG.
 */
using SharpVectors.Converters;
using SharpVectors.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ScreenRecorderLeClient.Classes.NetPowHelp
{
    /// <summary>
    /// 修改SVG文件的颜色。
    /// </summary>
    public class SvgViewboxEx : SharpVectors.Converters.SvgViewbox
    {
        //设置SVG图片的可设置颜色的属性
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(SvgViewboxEx), new PropertyMetadata(System.Windows.Media.Brushes.BlueViolet));

        /// <summary>
        /// These default brushes show whenever Fill or Stroke is left unset, because each bound
        /// shape loses its own SVG colours.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(SvgViewboxEx), new PropertyMetadata(System.Windows.Media.Brushes.DarkViolet));

        public Brush Fill
        {
            get { return (Brush)base.GetValue(FillProperty); }
            set { base.SetValue(FillProperty, value); }
        }
        public Brush Stroke
        {
            get { return (Brush)base.GetValue(StrokeProperty); }
            set { base.SetValue(StrokeProperty, value); }
        }

        protected override void OnSettingsChanged()
        {
            base.OnSettingsChanged();
           
            //遍历SVG中所有组件
            foreach (Drawing drawObject in ((SvgDrawingCanvas)base.Child).DrawObjects)
            {
                // The cast of Child to SvgDrawingCanvas throws if the child is another type. Only
                // GeometryDrawing objects are rebound; other drawings keep their SVG colours.
                GeometryDrawing geometryDrawing = drawObject as GeometryDrawing;
                if (geometryDrawing != null)
                {
                    Binding fillbinding = new Binding("Fill") { Source = this, Mode = BindingMode.OneWay };
                    //绑定设置G为new的颜色
                    BindingOperations.SetBinding(geometryDrawing, GeometryDrawing.BrushProperty, fillbinding);//把改变的属性绑定在原SVG组件的颜色上
                                                                                                                    //设置笔锋的颜色
                    if (geometryDrawing.Pen != null)
                    {
                        // Shapes without a pen have no outline, so only their fill gets a binding.
                        Binding StrokeBinding = new Binding("Stroke") { Source = this, Mode = BindingMode.OneWay };
                        BindingOperations.SetBinding(geometryDrawing.Pen, Pen.BrushProperty, StrokeBinding);//把改变的属性绑定在原SVG组件的颜色上
                    }
                }
               
            }
        }

        //上面代码 实现了通过修改【Fill】与【Stroke】值，来修改SVG的颜色。
        //使用的只要设置SVG标签的Fill，与Stroke值即可
    }
}
