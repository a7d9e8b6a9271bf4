/*
 * Gives a button a brief press pulse by shrinking it to 95% over 50 ms, then restoring it.
 */
using System;
using Xamarin.Forms;

namespace ObneLin.Helpers
{
    public class ExpandButtonTriggerAction : TriggerAction<Button>
    {

        protected override async void Invoke(Button button)
        {
            await button.ScaleTo(.95, 50, Easing.CubicOut);
            // Waiting for the shrink to finish runs the two scales in order, about 100 ms in
            // total.
            await button.ScaleTo(1, 50, Easing.CubicIn);
        }
    }
}
