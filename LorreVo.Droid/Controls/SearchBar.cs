/*
 * A search field that slides open by animating its own width from zero to the screen width less a
 * left margin, while an optional tag list fades out and its height shrinks to zero. Closing runs
 * the reverse animation and then hides the view. The inner input shows its clear icon only while
 * it holds text, and its text changes are relayed through TextChanged. SetLeftMargin and
 * SetTagList take effect only on the next Open or toggle.
 */
using System;
using System.Threading.Tasks;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace LorreVo.Droid.Controls
{
	public class SearchBar : FrameLayout
	{
		/// <summary>
		/// Created only by Initialize, so it stays null when the view is built through the JNI
		/// handle constructor.
		/// </summary>
		private EditTextWithAction _searchInput;
		private int _leftMargin;
		/// <summary>
		/// Optional view whose height is collapsed while the bar is open and restored when it
		/// closes.
		/// </summary>
		private View _tagList;

		public event EventHandler<TextChangedEventArgs> TextChanged;

		/// <summary>
		/// Relies on the width being animated to zero on close.
		/// </summary>
		public bool IsOpened => Width > 0;

		public string Query
		{
			get
			{
				// Returns null when the input was never created.
				return _searchInput?.Text;
			}
			set
			{
				if (_searchInput != null)
				{
					_searchInput.Text = value;
				}
			}
		}

		public SearchBar(Context context) : base(context)
		{
			Initialize();
		}

		public SearchBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public SearchBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Initialize();
		}

		public SearchBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			Initialize();
		}

		protected SearchBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public void SetLeftMargin(int margin)
		{
			_leftMargin = margin;
		}

		private void Initialize()
		{
			// The inflated layout supplies both the input and the cancel button and is added as
			// the only child.
			var view = Inflate(Context, Resource.Layout.search_bar, null);
			_searchInput = view.FindViewById<EditTextWithAction>(Resource.Id.search_query_input);
			_searchInput.AddActionOnRightDrawableTap(OnClearSearchQueryTapped);
			_searchInput.SetIconColor(WidgetExtensions.DrawablePosition.Left, Resource.Color.colorBlack);
			_searchInput.SetIconColor(WidgetExtensions.DrawablePosition.Right, Resource.Color.colorBlack);
			// The icon starts hidden unless the input already has text.
			_searchInput.SetIconVisible(WidgetExtensions.DrawablePosition.Right, !string.IsNullOrEmpty(_searchInput.Text));
			_searchInput.TextChanged += TextChangedHandler;
			_searchInput.EditorAction += EditorActionHandler;
			_searchInput.Hint = Core.Resources.Search;
			var closeSearchBar = view.FindViewById<Button>(Resource.Id.close_search_bar);
			closeSearchBar.Click += ClickHandler;
			closeSearchBar.Text = Core.Resources.Cancel;
			AddView(view);
		}

		public void SetTagList(View tagList)
		{
			_tagList = tagList;
		}

		public void RefreshClearIcon()
		{
			_searchInput.SetIconVisible(WidgetExtensions.DrawablePosition.Right, !string.IsNullOrEmpty(_searchInput.Text));
		}

		private void TextChangedHandler(object sender, TextChangedEventArgs e)
		{
			var text = e.Text?.ToString();
			_searchInput.SetIconVisible(WidgetExtensions.DrawablePosition.Right, !string.IsNullOrEmpty(text));
			// The icon is updated before subscribers are notified.
			TextChanged?.Invoke(this, e);
		}

		private void EditorActionHandler(object sender, TextView.EditorActionEventArgs e)
		{
			// Only Done closes the keyboard.
			if (e.ActionId == ImeAction.Done)
			{
				_searchInput.ClearFocus();
				ToggleKeyboard(false);
			}
		}

		private void OnClearSearchQueryTapped(EditTextWithAction obj)
		{
			// Emptying the text triggers TextChangedHandler, which hides the clear icon again.
			_searchInput.Text = string.Empty;
		}

		private void ClickHandler(object sender, EventArgs e)
		{
			// The bar is visible when its cancel button is tapped, so this toggle takes the
			// closing branch.
			_searchInput.Text = string.Empty;
			ToggleSearchBar();
		}

		/// <summary>
		/// Chooses its direction from Visibility alone. Opening is not awaited, while closing waits
		/// for the animation to finish before hiding the view and the keyboard.
		/// </summary>
		public async Task ToggleSearchBar()
		{
			var animationDuration = 250;
			//Opening the search bar
			if (Visibility == ViewStates.Gone)
			{
				Show(animationDuration);
				_searchInput.RequestFocus();
				ToggleKeyboard(true);
			}
			else
			{
				await Hide(animationDuration).ConfigureAwait(false);
				// Setting the view to Gone after the animation lets the next toggle open it again.
				Visibility = ViewStates.Gone;
				_searchInput.ClearFocus();
				ToggleKeyboard(false);
			}
		}

		private class HeightAnimatorUpdateListener : Java.Lang.Object, ValueAnimator.IAnimatorUpdateListener
		{
			private View _animatedView;

			public HeightAnimatorUpdateListener(View animatedView)
			{
				_animatedView = animatedView;
			}

			public void OnAnimationUpdate(ValueAnimator animation)
			{
				// The animators are built with OfInt, so the value is boxed as an int. Requesting
				// layout applies the new size on every frame.
				_animatedView.LayoutParameters.Height = (int)animation.AnimatedValue;
				_animatedView.RequestLayout();
			}
		}

		private class WidthAnimatorUpdateListener : Java.Lang.Object, ValueAnimator.IAnimatorUpdateListener
		{
			private View _animatedView;

			public WidthAnimatorUpdateListener(View animatedView)
			{
				_animatedView = animatedView;
			}

			public void OnAnimationUpdate(ValueAnimator animation)
			{
				_animatedView.LayoutParameters.Width = (int)animation.AnimatedValue;
				_animatedView.RequestLayout();
			}
		}

		private void Show(int animationDuration)
		{
			// With a 1080 px screen and a 120 px left margin, the bar grows to 960 px.
			var targetWidth = Resources.DisplayMetrics.WidthPixels - _leftMargin;
			// The width starts at zero, so the bar grows from nothing once it becomes visible.
			LayoutParameters.Width = 0;
			var animatorSet = new AnimatorSet();
			if (_tagList != null)
			{
				_tagList.Animate().Alpha(0.0f);
				// Collapses the tag list from its last measured height down to 0.
				var heightAnimator = ValueAnimator.OfInt(_tagList.MeasuredHeight, 0);
				heightAnimator.SetDuration(animationDuration);
				heightAnimator.AddUpdateListener(new HeightAnimatorUpdateListener(_tagList));
				animatorSet.Play(heightAnimator);
			}
			Visibility = ViewStates.Visible;
			Alpha = 0.0f;
			this.Animate().Alpha(1.0f);
			var widthAnimator = ValueAnimator.OfInt(0, targetWidth);
			widthAnimator.SetDuration(animationDuration);
			widthAnimator.AddUpdateListener(new WidthAnimatorUpdateListener(this));
			animatorSet.Play(widthAnimator);
			animatorSet.Start();
		}

		/// <summary>
		/// Shows the bar at full width at once without any animation, and collapses the tag list
		/// immediately.
		/// </summary>
		public void Open()
		{
			if (_tagList != null)
			{
				_tagList.Alpha = 0;
				_tagList.LayoutParameters.Height = 0;
			}
			Visibility = ViewStates.Visible;
			this.Alpha = 1;
			LayoutParameters.Width = Resources.DisplayMetrics.WidthPixels - _leftMargin;
			RequestLayout();
		}

		private Task Hide(int animationDuration)
		{
			var animatorSet = new AnimatorSet();
			if (_tagList != null)
			{
				// The tag list reappears at full opacity straight away; only its height is
				// animated.
				_tagList.Alpha = 1.0f;
				// Measured at its own width with no height limit, to get the tag list's natural
				// height back before it is expanded.
				_tagList.Measure(MeasureSpec.MakeMeasureSpec(_tagList.Width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
				// Grows from 0 back to the height measured just above.
				var heightAnimator = ValueAnimator.OfInt(0, _tagList.MeasuredHeight);
				heightAnimator.SetDuration(animationDuration);
				heightAnimator.AddUpdateListener(new HeightAnimatorUpdateListener(_tagList));
				animatorSet.Play(heightAnimator);
			}
			this.Animate().Alpha(0.0f);
			// Shrinks from the current width, so a bar that is already at 0 px has no width change
			// to animate.
			var widthAnimator = ValueAnimator.OfInt(Width, 0);
			widthAnimator.SetDuration(animationDuration);
			widthAnimator.AddUpdateListener(new WidthAnimatorUpdateListener(this));
			animatorSet.Play(widthAnimator);

			var tcs = new TaskCompletionSource<bool>();
			// Turns the end of the animator set into the task that ToggleSearchBar awaits.
			animatorSet.AnimationEnd += (s, e) => { tcs.SetResult(true); };
			animatorSet.Start();

			return tcs.Task;
		}

		private void ToggleKeyboard(bool show)
		{
			var inputMethodManager = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
			if (show)
			{
				// Implicit flags the request as not made directly by the user.
				inputMethodManager.ShowSoftInput(_searchInput, ShowFlags.Implicit);
			}
			else
			{
				// Hiding uses the focused view's window token, and nothing is hidden when the
				// Context is not an Activity or nothing has focus.
				var currentFocus = (Context as Android.App.Activity)?.CurrentFocus;
				if (currentFocus != null)
				{
					inputMethodManager.HideSoftInputFromWindow(currentFocus.WindowToken, HideSoftInputFlags.None);
				}
			}
		}
    }
}
