/*
 * ComboBox whose drop-down popup opens just below the box with its right edge aligned to the box's
 * right edge, so a wider list extends to the left.
 */
namespace FenriRix.CustomControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class LeftExpandingComboBox : ComboBox
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Requires the template to contain a Popup named PART_Popup; without it the cast or
            // the Placement assignment throws.
            var popup = (Popup)Template.FindName("PART_Popup", this);
            popup.Placement = PlacementMode.Custom;
            popup.CustomPopupPlacementCallback += (popupSize, targetSize, offset) => new[] 
                                                                                      {
                                                                                          new CustomPopupPlacement
                                                                                              {
                                                                                                  // X offset is box width minus popup width: a
                                                                                                  // 120-wide box with a 200-wide popup gives -80,
                                                                                                  // shifting the popup 80 left; Y equals box height.
                                                                                                  Point = new Point(targetSize.Width - popupSize.Width, targetSize.Height),
                                                                                              }
                                                                                      };
        }
    }
}
