/*
 * Implements a numbered pager: one Button per page, with at most a fixed number of slots laid out
 * left to right on `board`. Adding, removing or clicking a button updates `selectedPage` and calls
 * `redraw`, which clamps the selection and picks one of four layouts. Each layout clears `board`
 * and places buttons and two-dot separators at 22-pixel steps. After each change the control
 * raises the bubbling PageChanged routed event with the old and new page indexes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.ObjectModel;

namespace SwappingControl
{
	/// <summary>
	/// Interaction logic for Swapper.xaml
	/// </summary>
	public partial class Swapper : UserControl
	{
		
		/// <summary>
		/// Buttons in page order; each button's Content is a boxed int equal to its index plus one,
		/// and clicks and `fixContent` rely on that.
		/// </summary>
		private ObservableCollection<Button> content = new ObservableCollection<Button>();
		/// <summary>
		/// Layout threshold: up to this many pages are all drawn, and above it the collapsed
		/// layouts take about this many slots.
		/// </summary>
		private int countOfVisible;
		private int selectedPage = 0;
		public int SelectedPage 
		{
			get { return selectedPage; }
		}

		public int count
		{
			get { return content.Count; }
		}

		public Swapper(int countOfVisible)
		{
			InitializeComponent();
			// Values below 5 are raised to 5, e.g. 3 becomes 5.
			this.countOfVisible = Math.Max (countOfVisible, 5);
			addButton();
		}

		public void addButton()
		{
			var button = new Button();
			button.HorizontalAlignment = HorizontalAlignment.Left;
			button.VerticalAlignment = VerticalAlignment.Center;
			button.Background = Brushes.WhiteSmoke;
			button.Content = content.Count + 1;
			button.Click += changeSelection;
			content.Add (button);
			// Selects the new last page, so adding a page moves the selection to it.
			changeSelection (content.Count - 1);
		}

		public void removeActualButton()
		{
			// The last remaining page cannot be removed.
			if (content.Count > 1)
			{
				content.RemoveAt (selectedPage);
				// After removal `selectedPage` may equal Count, e.g. removing index 4 of 5;
				// `redraw` then clamps it to 3.
				fixContent (selectedPage);
				redraw ();
				// OldPage is -1 here, marking a removal rather than a move between pages.
				PageChangedEventArgs arg = new PageChangedEventArgs (-1, selectedPage);
				arg.RoutedEvent = PageChangedEvent;
				RaiseEvent (arg);
			}
		}

		private void fixContent (int position)
		{
			for (int i = position; i < content.Count; i++) 
			{
				// Relabels every button after the removed one, e.g. labels 1,2,4,5 become 1,2,3,4,
				// so label minus one is again the index.
				content [i].Content = ((int)content [i].Content) - 1;
			}
		}

		private void changeSelection(Object sender, RoutedEventArgs e)
		{
			// Gets the page index from the clicked button's label.
			changeSelection ((int)(((Button)sender).Content) - 1);
		}
			
		private void changeSelection(int index)
		{
			int old = selectedPage;
			selectedPage = index;
			redraw();
			PageChangedEventArgs arg = new PageChangedEventArgs (old, selectedPage);
			arg.RoutedEvent = PageChangedEvent;
			RaiseEvent (arg);
		}

		private void redraw()
		{
			if (selectedPage >= content.Count)
				selectedPage = content.Count - 1;
			if (selectedPage < 0)
				selectedPage = 0;
			
			if (content.Count <= countOfVisible)
				drawAll();
			else
			{
				// For countOfVisible 7: after = 2 and before = 2, so the middle view is 1, dots, 2
				// pages, current, 2 pages, dots, last. For 6: after = 2 and before = 1, so one page
				// before the current page and two after it.
				int after = (countOfVisible - 2) / 2;
				// Pages in the middle layout shown before the current page.
				int before = after + ((countOfVisible % 2) - 1);
				// With 7 slots and 20 pages: indexes up to 3 use `drawStart`, 16 and above use
				// `drawEnd`, and the rest use `drawMiddle`.
				if(selectedPage <= before + 1)
					drawStart();
				else if(selectedPage >= content.Count - after - 2)
					drawEnd();
				else
					drawMiddle (before, after);
			}
		}

		private void drawAll()
		{
			// Clears the board first; WPF throws if an element that already has a parent is added
			// again.
			board.Children.Clear ();
			for (int i = 0; i < content.Count; i++) 
			{
				drawButton (i, i * 22);
			}

		}

		private void drawStart()
		{
			board.Children.Clear ();
			int i = 0;
			// Draws the first countOfVisible-1 pages, then dots and the last page, for
			// countOfVisible+1 slots in all.
			for (i = 0; i < countOfVisible - 1; i++) 
			{
				drawButton (i, i * 22);
			}
			drawSeparator (i * 22);
			drawButton (content.Count - 1, (i+1)*22);
		}

		private void drawEnd()
		{
			board.Children.Clear ();
			drawButton (0, 0);
			drawSeparator (22);
			// The first page and dots, then the last countOfVisible-1 pages, starting in the third
			// slot at 44 pixels.
			for (int i = content.Count - countOfVisible + 1; i < content.Count; i++) 
			{
				drawButton (i, 44 + (i - (content.Count - countOfVisible + 1)) * 22);
			}
		}

		private void drawMiddle(int prev, int next)
		{
			board.Children.Clear ();
			int step = 0;
			drawButton (0, 22 * (step++));
			drawSeparator (22 * (step++));
			// Counts i down so that the earlier pages are drawn first, from left to right.
			for (int i = prev; i > 0; i--) 
			{
				drawButton (selectedPage - i, 22 * (step++));
			}
			drawButton (selectedPage, 22 * (step++));
			for (int i = 1; i <= next; i++) 
			{
				drawButton (selectedPage + i, 22 * (step++));
			}
			drawSeparator (22 * (step++));
			drawButton (content.Count - 1, 22 * (step));
		}

		private void drawSeparator(int margin)
		{
			var leftDot = new System.Windows.Shapes.Ellipse();
			leftDot.HorizontalAlignment = HorizontalAlignment.Left;
			leftDot.VerticalAlignment = VerticalAlignment.Center;
			// Both 2-pixel dots sit inside one 22-pixel slot, 6 and 13 pixels from its left edge.
			leftDot.Margin = new Thickness (margin + 6, 10, 5, 0);
			leftDot.Width = 2;
			leftDot.Height = 2;
			leftDot.Fill = Brushes.Black;
			board.Children.Add(leftDot);

			var rightDot = new System.Windows.Shapes.Ellipse();
			rightDot.HorizontalAlignment = HorizontalAlignment.Left;
			rightDot.VerticalAlignment = VerticalAlignment.Center;
			rightDot.Margin = new Thickness (margin + 13, 10, 5, 0);
			rightDot.Width = 2;
			rightDot.Height = 2;
			rightDot.Fill = Brushes.Black;
			board.Children.Add(rightDot);
		}

		private void drawButton(int buttonIndex, int margin)
		{
			var button = content [buttonIndex];
			button.Margin = new Thickness (margin, 0, 0, 0);
			// The selected page gets a crimson border and the others get gray.
			if (buttonIndex == selectedPage) 
			{
				button.BorderBrush = Brushes.Crimson;
			} 
			else 
			{
				button.BorderBrush = Brushes.Gray;
			}
			board.Children.Add(button);
		}

		public delegate void PageChangedEventHandler(object sender, PageChangedEventArgs e);

		public class PageChangedEventArgs : RoutedEventArgs 
		{
			private int oldPage;
			private int actualPage;

			public int OldPage 
			{
				get { return oldPage;}
			}

			public int ActualPage 
			{
				get { return actualPage;}
			}

			public PageChangedEventArgs (int oldPage, int actualPage)
			{
				this.oldPage = oldPage;
				this.actualPage = actualPage;
			}
		}
		/// <summary>
		/// PageChanged event. Raised when the page changes
		/// </summary>
		public static RoutedEvent PageChangedEvent = EventManager.RegisterRoutedEvent(
			"PageChanged", RoutingStrategy.Bubble, typeof(PageChangedEventHandler), typeof(Swapper));
        
		/// <summary>
		/// A CLR wrapper for the event is required, too.
		/// </summary>
		public event PageChangedEventHandler PageChanged
		{
			// These accessors route `PageChanged` subscriptions to the registered routed event.
			add { AddHandler(PageChangedEvent, value); }
			remove { RemoveHandler(PageChangedEvent, value); }
		}


		
	}
}
