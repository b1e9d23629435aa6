/*
 * Tag view carrying a replaceable selection object, which holds a selected flag and an accent
 * color. It raises PropertyChanged when that object is swapped.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.Contracts.Primitives
{
	public class TagInfo : TagView, INotifyPropertyChanged
	{
		private TagSelection _selection = new TagSelection();

		public TagInfo(TagView tagView)
		{
			// A null view leaves Id and Name at their defaults.
			if (tagView != null)
			{
				Id = tagView.Id;
				Name = tagView.Name;
			}
		}

		public TagSelection Selection
		{
			get => _selection;
			set
			{
				// TagSelection does not override equality, so this is a reference comparison.
				// Changing IsSelected or AccentColor on the current instance raises nothing; only
				// assigning a different instance notifies.
				if (_selection == value)
				{
					return;
				}

				_selection = value;
				RaisePropertyChanged();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged([CallerMemberName]string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public class TagSelection
		{
			public bool IsSelected { get; set; }
			public AccentColors AccentColor { get; set; }
		}
	}
}
