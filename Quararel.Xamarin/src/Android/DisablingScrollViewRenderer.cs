/*
 * Android scroll-view renderer that can stop the scroll view from taking over touches.
 * OnElementChanged keeps the Forms element when it is a DisablingScrollView. On each touch, if
 * that element has IsScrollingDisabled set, interception is declined so child views get the touch
 * instead. In every other case the default interception applies.
 */
using System;
using Android.Content;
using Android.Views;
using Quararel.Xamarin.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Quararel.Xamarin.Android
{
    public class DisablingScrollViewRenderer
    : ScrollViewRenderer
    {
        private DisablingScrollView _DisablingScrollView;

        public DisablingScrollViewRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            // The as-cast gives null for any other element type or on detach, and the touch
            // handler then falls back to default behaviour.
            _DisablingScrollView = e.NewElement as DisablingScrollView;
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            try
            {
                if (_DisablingScrollView == null)
                {
                    return base.OnInterceptTouchEvent(ev);
                }

                if (_DisablingScrollView.IsScrollingDisabled)
                {
                    return false;
                }

                return base.OnInterceptTouchEvent(ev);
            }
            catch (ObjectDisposedException)
            {
                // If reading the element throws ObjectDisposedException, the default interception
                // is used instead of crashing the touch pipeline.
                return base.OnInterceptTouchEvent(ev);
            }
        }
    }
}
