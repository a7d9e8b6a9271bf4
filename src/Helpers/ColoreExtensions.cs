namespace ObneLin.Helpers
{
    public static class ColoreExtensions
    {
        /// <summary>
        /// The same colour as System.Drawing.Color, the type of Step.Colore and of the toast colours.
        /// </summary>
        public static System.Drawing.Color ToSDColor(this Xamarin.Forms.Color colore)
        {
            return (System.Drawing.Color)colore;
        }
    }
}
