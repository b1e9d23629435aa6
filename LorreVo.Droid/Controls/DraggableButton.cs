/*
 * A card the user drags up and down inside a ConstraintLayout by changing its vertical constraint
 * bias, with views registered through AttachViewToDrag moving alongside it. The touch handler
 * keeps the press start and the last pointer position. Each move turns the pixel step into a bias
 * change. Releasing with under 10 px of travel counts as a click, and releasing after a move
 * carries on by five times the last step in an animated transition. The background switches
 * between the card's unpressed and pressed colors, which are captured when the view is attached.
 */
using System;
using System.Collections.Generic;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using AndroidX.CardView.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Transitions;
using TransitionManager = AndroidX.Transitions.TransitionManager;

namespace LorreVo.Droid.Controls
{
    public class DraggableButton : CardView
    {
        /// <summary>
        /// Raw Y of the previous move event. It is null between gestures and until the first move
        /// after Down, so that first move only records a position.
        /// </summary>
        private float? _lastY;
        /// <summary>
        /// Y step of the latest move, positive when the finger goes up. It drives the fling on
        /// release and stays null if the gesture never produced a step.
        /// </summary>
        private float? _lastDiff;
        /// <summary>
        /// Hides the base property and is null when the parent is not a ConstraintLayout. The bias
        /// code below depends on that parent.
        /// </summary>
        public new ConstraintLayout Parent => base.Parent as ConstraintLayout;
        private List<int> _attachedViewIds = new List<int>();
        /// <summary>
        /// Index 0 holds the unpressed color and index 1 the pressed color.
        /// </summary>
        private List<int> _backgroundColors = new List<int>();
        private float? _startY;

        public DraggableButton(Context context) : base(context)
        {
        }

        public DraggableButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DraggableButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr)
        {
        }

        protected DraggableButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            var parent = Parent;
            if (parent != null)
            {
                // Dragging is wired up only when the parent is a ConstraintLayout.
                Touch += DraggableButton_Touch;
            }
            InitializeBackgroundColorStates();
        }

        private void InitializeBackgroundColorStates()
        {
            // Each attach appends another pair, but the touch handler reads only indices 0 and 1,
            // so the colors from the first attach stay in use.
            var (start, end) = (CardBackgroundColor.GetColorForState(new[] { -Android.Resource.Attribute.StatePressed }, Color.Transparent),
                    CardBackgroundColor.GetColorForState(new[] { Android.Resource.Attribute.StatePressed }, Color.Transparent));
            _backgroundColors.Add(start);
            _backgroundColors.Add(end);
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            Touch -= DraggableButton_Touch;
        }

        public void AttachViewToDrag(int viewId)
        {
            _attachedViewIds.Add(viewId);
        }


        private void DraggableButton_Touch(object sender, View.TouchEventArgs e)
        {
            if (!_lastY.HasValue)
            {
                e.Handled = false;
            }
            switch (e.Event.Action)
            {
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    if (e.Event.Action == MotionEventActions.Up && _startY.HasValue && _lastY.HasValue)
                    {
                        // Under 10 px between touch-down and the last move counts as a tap, unless
                        // the gesture was cancelled; a gesture with no move has no last position
                        // and never clicks here.
                        var diff = Math.Abs(_startY.Value - _lastY.Value);
                        if (diff < 10)
                        {
                            CallOnClick();
                        }
                    }
                    _startY = null;
                    _lastY = null;
                    SetCardBackgroundColor(_backgroundColors[0]);
                    if (_lastDiff != null)
                    {
                        // Continues the motion as a fling of five times the last step. A last step
                        // of 20 px up becomes 100 px, which with 900 px of usable height lowers
                        // the bias by about 0.11 before clamping.
                        var bias = ComputeNewBias(_lastDiff.Value * 5);
                        _lastDiff = null;
                        AnimateButtonToEndState(bias);
                    }
                    break;
                case MotionEventActions.Down:
                    // Only the start position and the pressed color are set here, and the bias is
                    // left unchanged.
                    _startY = e.Event.RawY;
                    SetCardBackgroundColor(_backgroundColors[1]);
                    break;
                case MotionEventActions.Move:
                    {
                        var rawY = e.Event.RawY;
                        if (_lastY.HasValue)
                        {
                            // Moving up gives a positive diff, which lowers the bias so the card
                            // follows the finger toward the top.
                            var diff = _lastY.Value - rawY;
                            _lastDiff = diff;
                            var bias = ComputeNewBias(diff);
                            UpdateBias(bias);
                        }

                        _lastY = rawY;
                    }
                    break;
            }
        }

        /// <summary>
        /// Converts a pixel step into a new vertical bias by dividing it by the parent height less
        /// the card's top and bottom margins. With bias 0.5, a 1000 px parent, 100 px of margins
        /// and a step of 90 px, the result is 0.5 - 90/900 = 0.4. The result is clamped to 0..1,
        /// and it is null when the layout params are not ConstraintLayout params.
        /// </summary>
        private float? ComputeNewBias(float diff)
        {
            float? result = null;
            if (LayoutParameters is ConstraintLayout.LayoutParams param)
            {
                result = param.VerticalBias;
                var parentHeight = (float)Parent.Height;
                var margins = param.TopMargin + param.BottomMargin;
                parentHeight -= margins;
                var diffInBias = diff / parentHeight;
                result -= diffInBias;
                if (result > 1)
                {
                    result = 1;
                }
                else if (result < 0)
                {
                    result = 0;
                }
            }
            return result;
        }

        private void UpdateBias(float? bias)
        {
            if (bias.HasValue)
            {
                var constraintSet = new ConstraintSet();
                // Cloning keeps every other constraint of the parent, so only the biases change.
                constraintSet.Clone(Parent);
                constraintSet.SetVerticalBias(Id, bias.Value);
                // Attached views get the same bias so they move in step with the card.
                foreach (var id in _attachedViewIds)
                {
                    constraintSet.SetVerticalBias(id, bias.Value);
                }
                constraintSet.ApplyTo(Parent);
            }
        }

        private void AnimateButtonToEndState(float? bias)
        {
            if (bias == null)
            {
                return;
            }

            var transition = new AutoTransition().SetDuration(350).SetInterpolator(new DecelerateInterpolator());
            // Begun before the constraint change, so the change animates over 350 ms with
            // deceleration instead of jumping.
            TransitionManager.BeginDelayedTransition(Parent, transition);
            UpdateBias(bias);
        }
    }
}
