using System.Collections;
using System.Timers;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;

namespace GalleBex
{
	/// <summary>
	/// lPanel and lPanelNumber are parallel lists, so every add and remove must touch both at the
	/// same index.
	/// </summary>
	public class MyPanelStack
	{
		private InputPanel	ip;
		private ArrayList	lPanel;
		private ArrayList	lPanelNumber;
		private int			affichageCourant;

		public MyPanelStack(InputPanel given_ip)
		{
			ip = given_ip;
			lPanel = new ArrayList();
			lPanelNumber = new ArrayList();
			affichageCourant = 0;
		}

		// like a PUSH operation. Add another panel into the current stack of panels
		public void PushAndShow(StackablePanel p, int n)
		{
			// Every panel switch disables the InputPanel, which hides the soft keyboard.
			ip.Enabled = false;

			// recuperation du dernier panel
			int lastPanel = lPanel.Count - 1;
			if (lastPanel >= 0)
			{
				// on cache l'affichage
				StackablePanel last = (StackablePanel)(lPanel[lastPanel]);
				// Panels below the top stay in the list, only hidden.
				last.Hide();
			}

			// affichage du tableau courant
			lPanel.Add(p);
			lPanelNumber.Add(n);
			p.Show();
			affichageCourant = n;
		}

		// like a POP operation. Remove the top-most panel from the stack
		public void PopAndShow()
		{
			ip.Enabled = false;

			// recuperation du dernier panel
			int lastPanel = lPanel.Count - 1;
			if (lastPanel >= 0)
			{
				// on cache l'affichage
				StackablePanel last = (StackablePanel)(lPanel[lastPanel]);
				last.Hide();

				// et on le detruit
				lPanel.RemoveAt(lastPanel);
				lPanelNumber.RemoveAt(lastPanel);
			}

			// Popping the last panel leaves nothing shown, and affichageCourant keeps the popped
			// number.
			lastPanel --;
			StackablePanel l = null;
			if (lastPanel >= 0)
			{
				l = (StackablePanel)(lPanel[lastPanel]);
				l.Show();
				affichageCourant = (int)lPanelNumber[lastPanel];
			}
		}

		// like a REPLACE operation. Popping the current stack then PUSH the given panel
		public void PopAndShow(StackablePanel p, int n)
		{
			ip.Enabled = false;

			// recuperation du dernier panel
			int lastPanel = lPanel.Count - 1;
			// On an empty stack this simply pushes p.
			if (lastPanel >= 0)
			{
				// on cache l'affichage
				StackablePanel last = (StackablePanel)(lPanel[lastPanel]);
				last.Hide();

				// et on le detruit
				lPanel.RemoveAt(lastPanel);
				lPanelNumber.RemoveAt(lastPanel);
			}

			// affichage du tableau courant
			lPanel.Add(p);
			lPanelNumber.Add(n);
			p.Show();
			affichageCourant = n;
		}

		// reset the complete stack and push the given panel
		public void PopAllAndShow(StackablePanel p, int n)
		{
			ip.Enabled = false;

			// Every panel is hidden, not only the top one.
			for (int i = 0, c = lPanel.Count; i < c; i++)
			{
				StackablePanel last = (StackablePanel)(lPanel[i]);
				last.Hide();
			}

			lPanel.Clear();
			lPanelNumber.Clear();

			// affichage du tableau courant
			lPanel.Add(p);
			lPanelNumber.Add(n);
			p.Show();
			affichageCourant = n;
		}

		public int GetAffichageCourant()
		{
			return affichageCourant;
		}
	}
}
