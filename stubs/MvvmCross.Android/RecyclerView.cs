// Replacement of MvvmCross's AndroidX RecyclerView support: MvxRecyclerView, its adapter and view holder with per-item binding.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.DroidX.RecyclerView
{
	using AndroidRecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

	/// <summary>Its item view is bound to its DataContext (the item); a click executes Click with the item.</summary>
	public class MvxRecyclerViewHolder : AndroidRecyclerView.ViewHolder, IMvxBindingContextOwner
	{
		public MvxRecyclerViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView)
		{
			BindingContext = context;
			itemView.Click += (s, e) =>
			{
				if (Click?.CanExecute(DataContext) == true)
					Click.Execute(DataContext);
			};
			itemView.ViewDetachedFromWindow += (s, e) => BindingContext.ClearAllBindings();
		}

		public IMvxBindingContext BindingContext { get; set; }

		public object DataContext
		{
			get => BindingContext.DataContext;
			set => BindingContext.DataContext = value;
		}

		/// <summary>
		/// Only a click command here, whereas the MvvmCross view holder also carries a long-click
		/// command.
		/// </summary>
		public ICommand Click { get; set; }
	}

	/// <summary>One item view per item of ItemsSource (followed through collection changes), binding-inflated from ItemTemplateId; none until a template is set.</summary>
	public class MvxRecyclerAdapter : AndroidRecyclerView.Adapter
	{
		private IEnumerable _itemsSource;
		private int _itemTemplateId;

		public MvxRecyclerAdapter(IMvxAndroidBindingContext bindingContext) => BindingContext = bindingContext;

		protected IMvxAndroidBindingContext BindingContext { get; }

		public ICommand ItemClick { get; set; }

		public int ItemTemplateId
		{
			get => _itemTemplateId;
			set
			{
				if (_itemTemplateId == value)
					return;
				_itemTemplateId = value;
				NotifyDataSetChanged();
			}
		}

		public IEnumerable ItemsSource
		{
			get => _itemsSource;
			set
			{
				if (ReferenceEquals(_itemsSource, value))
					return;
				if (_itemsSource is INotifyCollectionChanged old)
					old.CollectionChanged -= OnCollectionChanged;
				_itemsSource = value;
				if (value is INotifyCollectionChanged changing)
					changing.CollectionChanged += OnCollectionChanged;
				NotifyDataSetChanged();
			}
		}

		public override int ItemCount => _itemTemplateId == 0 || _itemsSource == null ? 0 : _itemsSource is ICollection collection ? collection.Count : _itemsSource.Cast<object>().Count();

		public object GetItem(int position) => _itemsSource is IList list ? list[position] : _itemsSource.Cast<object>().ElementAt(position);

		/// <summary>
		/// Every position reports the one ItemTemplateId as its view type, whereas the MvvmCross
		/// adapter can choose a template per item through an item template selector.
		/// </summary>
		public override int GetItemViewType(int position) => ItemTemplateId;

		public override AndroidRecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var context = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
			return new MvxRecyclerViewHolder(InflateViewForHolder(parent, viewType, context), context);
		}

		protected virtual View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
			=> bindingContext.BindingInflate(viewType, parent, false);

		public override void OnBindViewHolder(AndroidRecyclerView.ViewHolder holder, int position)
		{
			var itemHolder = (MvxRecyclerViewHolder)holder;
			itemHolder.DataContext = GetItem(position);
			itemHolder.Click = ItemClick;
		}

		/// <summary>
		/// Any collection change reloads the whole list, whereas the MvvmCross adapter sends
		/// per-range insert, remove and move notifications.
		/// </summary>
		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Stubs.Phone.RunOnUi(NotifyDataSetChanged);
	}

	/// <summary>Made by the layout inflater with a default adapter (template from local:MvxItemTemplate); a new Adapter takes over ItemsSource, ItemClick and the template.</summary>
	public class MvxRecyclerView : AndroidRecyclerView
	{
		public MvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Adapter = new MvxRecyclerAdapter(MvxAndroidBindingContext.Current ?? new MvxAndroidBindingContext(context, context as IMvxLayoutInflaterHolder))
			{
				ItemTemplateId = MvxBindingEngine.LayoutId(attrs, "MvxItemTemplate")
			};
		}

		public MvxRecyclerAdapter Adapter
		{
			get => GetAdapter() as MvxRecyclerAdapter;
			set
			{
				if (Adapter is { } old && value != null)
				{
					value.ItemsSource = old.ItemsSource;
					value.ItemClick = old.ItemClick;
					value.ItemTemplateId = old.ItemTemplateId;
				}
				SetAdapter(value);
			}
		}

		public IEnumerable ItemsSource
		{
			get => Adapter.ItemsSource;
			set => Adapter.ItemsSource = value;
		}

		public int ItemTemplateId
		{
			get => Adapter.ItemTemplateId;
			set => Adapter.ItemTemplateId = value;
		}

		public ICommand ItemClick
		{
			get => Adapter.ItemClick;
			set => Adapter.ItemClick = value;
		}
	}
}
