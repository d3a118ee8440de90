/*
 * A StackPanel carrying one string, set at construction and changeable through HeaderValue; it
 * adds no children itself.
 */
using System.Windows.Controls;
using System.Windows;

namespace MachineBuilder
{
    class Header : StackPanel
    {
        private string headerValue;

        public string HeaderValue
        {
            get { return headerValue; }
            set { headerValue = value; }
        }

        public Header(string headerValue)
        {
            this.headerValue = headerValue;
        }
    }
}
