/*
 * Declares an empty window type that adds nothing to Window.
 */
using System.Windows;

namespace PeldeNor
{
    public class W_Information : Window
    {
    }
}
