/*
 * An Entry subclass that adds no behavior of its own.
 */
using Xamarin.Forms;

namespace FentaZa.Core
{
    public class MyEntry : Entry
    {
        public MyEntry()
        {
        }
    }
}
