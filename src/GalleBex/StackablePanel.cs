/*
 * Declares a three-method contract for panels: build, show and hide.
 */
using System.Windows.Forms;

namespace GalleBex
{
    public interface StackablePanel
    {
        void Build();
        void Show();
        void Hide();
    }
}
