/*
 * Implements a Grid-based bar of four items, each made of an image element and a stack layout
 * element, whose tap handlers disable both elements of the tapped item so that a repeated tap on
 * either one does nothing more. The handlers come in pairs, one per element, and each pair does
 * the same work in opposite order. The constructor builds the visual tree and then enables all
 * eight elements, giving the starting state that the handlers move away from.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.UserControls
{
    public partial class TabbedNavigationBar : Grid
    {
        // ITEM1
        #region ImageCommand1IsEnabled
        private void ImageCommand1IsEnabled_Tapped(object sender, EventArgs e)
        {           
            // Both elements of item 1 are disabled together, since disabling only the tapped one
            // would leave its partner still able to react.
            ImageCommand1IsEnabled.IsEnabled = false; // desabilito la pressione sull'immagine svg
            StackLayoutCommand1IsEnabled.IsEnabled = false; // desabilito la pressione sullo stack
        }
        #endregion

        #region StackLayoutCommand1IsEnabled
        /// <summary>
        /// Same effect as the image handler above; the order of the two assignments does not change
        /// the result.
        /// </summary>
        private void StackLayoutCommand1IsEnabled_Tapped(object sender, EventArgs e)
        {                        
            StackLayoutCommand1IsEnabled.IsEnabled = false; // desabilito la pressione sullo stack
            ImageCommand1IsEnabled.IsEnabled = false; // desabilito la pressione sull'immagine svg
        }
        #endregion

        // ITEM2
        #region ImageCommand2IsEnabled
        private void ImageCommand2IsEnabled_Tapped(object sender, EventArgs e)
        {          
            ImageCommand2IsEnabled.IsEnabled = false;
            StackLayoutCommand2IsEnabled.IsEnabled = false;
        }
        #endregion

        #region StackLayoutCommand2IsEnabled
        /// <summary>
        /// Items 2 to 4 repeat the item 1 pattern, each with its own pair of elements.
        /// </summary>
        private void StackLayoutCommand2IsEnabled_Tapped(object sender, EventArgs e)
        {                       
            StackLayoutCommand2IsEnabled.IsEnabled = false;
            ImageCommand2IsEnabled.IsEnabled = false;
        }
        #endregion

        // ITEM3
        #region ImageCommand3IsEnabled
        private void ImageCommand3IsEnabled_Tapped(object sender, EventArgs e)
        {           
            ImageCommand3IsEnabled.IsEnabled = false;
            StackLayoutCommand3IsEnabled.IsEnabled = false;

        }
        #endregion

        #region StackLayoutCommand3IsEnabled
        private void StackLayoutCommand3IsEnabled_Tapped(object sender, EventArgs e)
        {                       
            StackLayoutCommand3IsEnabled.IsEnabled = false;
            ImageCommand3IsEnabled.IsEnabled = false;

        }
        #endregion

        // ITEM4
        #region ImageCommand4IsEnabled
        private void ImageCommand4IsEnabled_Tapped(object sender, EventArgs e)
        {           
            ImageCommand4IsEnabled.IsEnabled = false;
            StackLayoutCommand4IsEnabled.IsEnabled = false;

        }
        #endregion

        #region StackLayoutCommand4IsEnabled
        private void StackLayoutCommand4IsEnabled_Tapped(object sender, EventArgs e)
        {                        
            StackLayoutCommand4IsEnabled.IsEnabled = false;
            ImageCommand4IsEnabled.IsEnabled = false;

        }
        #endregion

        public TabbedNavigationBar()
        {
            // Must run first, because the named elements used below are created here and would
            // still be null before this call.
            InitializeComponent();

            // Every item starts tappable, whatever enabled state the markup may have set.
            ImageCommand1IsEnabled.IsEnabled = true;
            ImageCommand2IsEnabled.IsEnabled = true;
            ImageCommand3IsEnabled.IsEnabled = true;
            ImageCommand4IsEnabled.IsEnabled = true;
            StackLayoutCommand1IsEnabled.IsEnabled = true;
            StackLayoutCommand2IsEnabled.IsEnabled = true;
            StackLayoutCommand3IsEnabled.IsEnabled = true;
            StackLayoutCommand4IsEnabled.IsEnabled = true;
        }
    }
}
