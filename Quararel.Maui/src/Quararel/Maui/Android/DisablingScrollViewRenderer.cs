using System;
using Android.Content;
using Android.Views;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;

namespace Quararel.Maui.Android;
public class DisablingScrollViewRenderer : ScrollViewRenderer
{
    private Controls.DisablingScrollView _DisablingScrollView;

    public DisablingScrollViewRenderer(Context context) : base(context)
    {

    }

    protected override void OnElementChanged(Microsoft.Maui.Controls.Platform.VisualElementChangedEventArgs e)
    {
        base.OnElementChanged(e);
        // Null when the element is not a DisablingScrollView or is being detached, and then
        // touches pass through as normal.
        _DisablingScrollView = e.NewElement as Controls.DisablingScrollView;
    }

    /// <summary>
    /// Returning false keeps the scroll view from taking over the touch stream, so it never
    /// scrolls, while children still receive touches.
    /// </summary>
    public override bool OnInterceptTouchEvent(MotionEvent ev)
    {
        try
        {
            // As we are disposing of the element and also interacting with the pointers 
            // the scroll disabling may throw and object disposed exception. So we included the 
            // code into try-catch statement.
            if (_DisablingScrollView != null && _DisablingScrollView.IsScrollingDisabled)
                return false;
            return base.OnInterceptTouchEvent(ev);
        }
        catch (ObjectDisposedException)
        {
            return base.OnInterceptTouchEvent(ev);
        }
    }
}
