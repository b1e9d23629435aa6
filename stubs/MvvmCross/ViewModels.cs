// Replacement of MvvmCross view-model types (MvvmCross is not served here).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MvvmCross.ViewModels
{
	public interface IMvxBundle
	{
		IDictionary<string, string> Data { get; }
	}

	public class MvxObservableCollection<T> : ObservableCollection<T>
	{
		public MvxObservableCollection() { }
		public MvxObservableCollection(IEnumerable<T> items) : base(items) { }
	}
}
