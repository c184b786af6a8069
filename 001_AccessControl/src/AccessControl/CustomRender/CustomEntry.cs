/*
 * Subclass of the Xamarin.Forms Entry that adds no members.
 */
using Xamarin.Forms;

namespace AccessControl.CustomRender
{
    public class CustomEntry : Entry
    {
        public CustomEntry():base()
        {
        }
    }
}
