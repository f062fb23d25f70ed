/*
 * A decorator that cancels the device DPI scaling of its content once it is loaded. For example,
 * at a device scale of 1.5 the matrix gives M11 = 1.5, so the content is scaled by 1/1.5 ≈ 0.667.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenriRix.CustomControls
{
    public class DpiDecorator : Decorator
    {
        public DpiDecorator()
        {
            this.Loaded += (s, e) =>
                {
                    PresentationSource source = PresentationSource.FromVisual(this);
                    // Until the control is attached to a presentation source there is no device
                    // transform, so no transform is applied.
                    if (source?.CompositionTarget != null)
                    {
                        Matrix m = source.CompositionTarget.TransformToDevice;
                        var dpiTransform = new ScaleTransform(1.0 / m.M11, 1.0 / m.M22);
                        if (dpiTransform.CanFreeze)
                        {
                            dpiTransform.Freeze();
                        }
                        this.LayoutTransform = dpiTransform;
                    }
                };
        }
    }
}
