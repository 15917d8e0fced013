using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Core.Extensions;


namespace Microsoft.Maui.Controls;

/// <summary>
/// Fades a Button's text color by driving red, green, blue and alpha as four separate child
/// animations over the same 0 to 1 span. The other classes in this file repeat the same steps for
/// other control types.
/// </summary>
static class ColorAnimationExtensions_Button
{
	/// <summary>
	/// Animate the text color from the current value of <paramref name="element" /> to <paramref name="color" />.
	/// </summary>
	/// <param name="element">The view <see langword="this" /> extension logic is applied to.</param>
	/// <param name="color">The target color.</param>
	/// <param name="rate">The amount of time, in milliseconds, between each update event. The default is 16 milliseconds.</param>
	/// <param name="length">The amount of time, in milliseconds, the animation takes. The default is 250 milliseconds.</param>
	/// <param name="easing">The <see cref="Easing" /> used with the animation. The default value is <see langword="null" />, which represents a linear easing function.</param>
	/// <exception cref="ArgumentNullException">Thrown when either <paramref name="element"/> or <paramref name="color"/> are <see langword="null"/>.</exception>
	/// <returns>A <see cref="Task"/> that will finish after the animation is complete, or if the animation was overridden by another animation</returns>
	public static Task<bool> TextColorTo(this Button element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		// These checks sit outside the try block, so a null element or color throws to the caller.
		// The catch below does not turn them into a false result, even though
		// ArgumentNullException derives from ArgumentException.
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			// since the element is possibly not an ITextStyle element that has TextColor. We use Argument Exception rather than ArgumentNullException
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// The channel helpers read TextColor.Red, Green, Blue and Alpha when each child animation
		// is built. A null color has to be replaced before that point, or building the animation
		// would dereference null.
		if (element.TextColor is null)
		{
			// Transparent has every channel at zero, so a control with no color fades in from
			// invisible. Fading to opaque white, for example, moves each channel from 0 to 1 over
			// the whole length.
			element.TextColor = Colors.Transparent;
		}

		// The returned task completes only through this source. It completes in the Commit
		// finished callback, or with false when building or committing throws an
		// ArgumentException.
		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			// The parent animation holds the four channel animations and runs them together. Each
			// child covers the full 0 to 1 span, so all channels start and end at the same
			// moments.
			var animation = new Animation();
			// Each child records its starting channel value now, from the color that was current
			// or substituted above. Its setter later reads TextColor again and replaces only its
			// own channel, so the four updates in one frame build on each other and don't
			// overwrite each other.
			animation.Add(0, 1, TextColorRedAnimation(element, color.Red));
			animation.Add(0, 1, TextColorGreenAnimation(element, color.Green));
			animation.Add(0, 1, TextColorBlueAnimation(element, color.Blue));
			// Alpha is animated like the other channels. A fade to a transparent target therefore
			// hides the text gradually instead of switching it off at the end.
			animation.Add(0, 1, TextColorAlphaAnimation(element, color.Alpha));

			// Mimic background color transition
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) =>
			{
				// The finished callback's arguments are discarded, so the task result is true
				// whenever the callback runs. The handle name is nameof(TextColorTo), so starting
				// another TextColorTo on the same element uses the same handle as the running one.
				// With the defaults, 250 ms at a 16 ms rate gives about 15 updates.
				animationCompletionSource.SetResult(true);
			});
		}
		catch (ArgumentException e)
		{
			// The exception is only written to the trace output. The caller sees only the false
			// result.
			Trace.WriteLine($"{e.GetType().Name} thrown in {typeof(ColorAnimationExtensions_Button).FullName}: {e.Message}");
			animationCompletionSource.SetResult(false);
		}

		// Returned without awaiting. The caller decides whether to wait for the fade.
		return animationCompletionSource.Task;
	}
	
	/// <summary>
	/// The starting red is taken from the element when this is called, not when the animation first
	/// ticks. Any color change made between building and committing is ignored as a start point.
	/// </summary>
	internal static Animation TextColorRedAnimation(Button element, float targetRed)
		=> new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

	internal static Animation TextColorGreenAnimation(Button element, float targetGreen)
		=> new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

	internal static Animation TextColorBlueAnimation(Button element, float targetBlue)
		=> new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

	/// <summary>
	/// The value from the animation callback is cast to float before WithAlpha. The three color
	/// setters above pass it through without a cast.
	/// </summary>
	internal static Animation TextColorAlphaAnimation(Button element, float targetAlpha)
		=> new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);	
}


/// <summary>
/// Same steps as the Button version, applied to a DatePicker's text color.
/// </summary>
static class ColorAnimationExtensions_DatePicker
{
	/// <summary>
	/// Animate the text color from the current value of <paramref name="element" /> to <paramref name="color" />.
	/// </summary>
	/// <param name="element">The view <see langword="this" /> extension logic is applied to.</param>
	/// <param name="color">The target color.</param>
	/// <param name="rate">The amount of time, in milliseconds, between each update event. The default is 16 milliseconds.</param>
	/// <param name="length">The amount of time, in milliseconds, the animation takes. The default is 250 milliseconds.</param>
	/// <param name="easing">The <see cref="Easing" /> used with the animation. The default value is <see langword="null" />, which represents a linear easing function.</param>
	/// <exception cref="ArgumentNullException">Thrown when either <paramref name="element"/> or <paramref name="color"/> are <see langword="null"/>.</exception>
	/// <returns>A <see cref="Task"/> that will finish after the animation is complete, or if the animation was overridden by another animation</returns>
	public static Task<bool> TextColorTo(this DatePicker element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			// since the element is possibly not an ITextStyle element that has TextColor. We use Argument Exception rather than ArgumentNullException
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// Must run before the channel animations are built, because they read each channel of
		// TextColor at construction time.
		if (element.TextColor is null)
		{
			element.TextColor = Colors.Transparent;
		}

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			animation.Add(0, 1, TextColorRedAnimation(element, color.Red));
			animation.Add(0, 1, TextColorGreenAnimation(element, color.Green));
			animation.Add(0, 1, TextColorBlueAnimation(element, color.Blue));
			animation.Add(0, 1, TextColorAlphaAnimation(element, color.Alpha));

			// Mimic background color transition
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) =>
			{
				// True here also covers the case where the callback fires for an animation that
				// did not run to its end, since the callback's arguments are ignored.
				animationCompletionSource.SetResult(true);
			});
		}
		catch (ArgumentException e)
		{
			Trace.WriteLine($"{e.GetType().Name} thrown in {typeof(ColorAnimationExtensions_DatePicker).FullName}: {e.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}
	
	internal static Animation TextColorRedAnimation(DatePicker element, float targetRed)
		=> new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

	internal static Animation TextColorGreenAnimation(DatePicker element, float targetGreen)
		=> new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

	internal static Animation TextColorBlueAnimation(DatePicker element, float targetBlue)
		=> new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

	internal static Animation TextColorAlphaAnimation(DatePicker element, float targetAlpha)
		=> new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);	
}


/// <summary>
/// Same steps as the Button version, applied to an Editor's text color.
/// </summary>
static class ColorAnimationExtensions_Editor
{
	/// <summary>
	/// Animate the text color from the current value of <paramref name="element" /> to <paramref name="color" />.
	/// </summary>
	/// <param name="element">The view <see langword="this" /> extension logic is applied to.</param>
	/// <param name="color">The target color.</param>
	/// <param name="rate">The amount of time, in milliseconds, between each update event. The default is 16 milliseconds.</param>
	/// <param name="length">The amount of time, in milliseconds, the animation takes. The default is 250 milliseconds.</param>
	/// <param name="easing">The <see cref="Easing" /> used with the animation. The default value is <see langword="null" />, which represents a linear easing function.</param>
	/// <exception cref="ArgumentNullException">Thrown when either <paramref name="element"/> or <paramref name="color"/> are <see langword="null"/>.</exception>
	/// <returns>A <see cref="Task"/> that will finish after the animation is complete, or if the animation was overridden by another animation</returns>
	public static Task<bool> TextColorTo(this Editor element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			// since the element is possibly not an ITextStyle element that has TextColor. We use Argument Exception rather than ArgumentNullException
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// A null color is swapped for transparent, so the fade starts from all channels at zero.
		if (element.TextColor is null)
		{
			element.TextColor = Colors.Transparent;
		}

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			animation.Add(0, 1, TextColorRedAnimation(element, color.Red));
			animation.Add(0, 1, TextColorGreenAnimation(element, color.Green));
			animation.Add(0, 1, TextColorBlueAnimation(element, color.Blue));
			animation.Add(0, 1, TextColorAlphaAnimation(element, color.Alpha));

			// Mimic background color transition
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) =>
			{
				// Completes the task with true once the shared TextColorTo handle calls back.
				animationCompletionSource.SetResult(true);
			});
		}
		catch (ArgumentException e)
		{
			Trace.WriteLine($"{e.GetType().Name} thrown in {typeof(ColorAnimationExtensions_Editor).FullName}: {e.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}
	
	internal static Animation TextColorRedAnimation(Editor element, float targetRed)
		=> new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

	internal static Animation TextColorGreenAnimation(Editor element, float targetGreen)
		=> new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

	internal static Animation TextColorBlueAnimation(Editor element, float targetBlue)
		=> new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

	internal static Animation TextColorAlphaAnimation(Editor element, float targetAlpha)
		=> new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);	
}


/// <summary>
/// Same steps as the Button version, applied to an Entry's text color.
/// </summary>
static class ColorAnimationExtensions_Entry
{
	/// <summary>
	/// Animate the text color from the current value of <paramref name="element" /> to <paramref name="color" />.
	/// </summary>
	/// <param name="element">The view <see langword="this" /> extension logic is applied to.</param>
	/// <param name="color">The target color.</param>
	/// <param name="rate">The amount of time, in milliseconds, between each update event. The default is 16 milliseconds.</param>
	/// <param name="length">The amount of time, in milliseconds, the animation takes. The default is 250 milliseconds.</param>
	/// <param name="easing">The <see cref="Easing" /> used with the animation. The default value is <see langword="null" />, which represents a linear easing function.</param>
	/// <exception cref="ArgumentNullException">Thrown when either <paramref name="element"/> or <paramref name="color"/> are <see langword="null"/>.</exception>
	/// <returns>A <see cref="Task"/> that will finish after the animation is complete, or if the animation was overridden by another animation</returns>
	public static Task<bool> TextColorTo(this Entry element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			// since the element is possibly not an ITextStyle element that has TextColor. We use Argument Exception rather than ArgumentNullException
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// Replaces a missing color before the channel values are read for the start points.
		if (element.TextColor is null)
		{
			element.TextColor = Colors.Transparent;
		}

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			animation.Add(0, 1, TextColorRedAnimation(element, color.Red));
			animation.Add(0, 1, TextColorGreenAnimation(element, color.Green));
			animation.Add(0, 1, TextColorBlueAnimation(element, color.Blue));
			animation.Add(0, 1, TextColorAlphaAnimation(element, color.Alpha));

			// Mimic background color transition
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) =>
			{
				// Completes the task with true. An ArgumentException while building or committing
				// gives false instead.
				animationCompletionSource.SetResult(true);
			});
		}
		catch (ArgumentException e)
		{
			Trace.WriteLine($"{e.GetType().Name} thrown in {typeof(ColorAnimationExtensions_Entry).FullName}: {e.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}
	
	internal static Animation TextColorRedAnimation(Entry element, float targetRed)
		=> new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

	internal static Animation TextColorGreenAnimation(Entry element, float targetGreen)
		=> new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

	internal static Animation TextColorBlueAnimation(Entry element, float targetBlue)
		=> new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

	internal static Animation TextColorAlphaAnimation(Entry element, float targetAlpha)
		=> new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);	
}


/// <summary>
/// Same steps as the Button version, typed for InputView. Entry and Editor also have their own
/// overloads in this file.
/// </summary>
static class ColorAnimationExtensions_InputView
{
	/// <summary>
	/// Animate the text color from the current value of <paramref name="element" /> to <paramref name="color" />.
	/// </summary>
	/// <param name="element">The view <see langword="this" /> extension logic is applied to.</param>
	/// <param name="color">The target color.</param>
	/// <param name="rate">The amount of time, in milliseconds, between each update event. The default is 16 milliseconds.</param>
	/// <param name="length">The amount of time, in milliseconds, the animation takes. The default is 250 milliseconds.</param>
	/// <param name="easing">The <see cref="Easing" /> used with the animation. The default value is <see langword="null" />, which represents a linear easing function.</param>
	/// <exception cref="ArgumentNullException">Thrown when either <paramref name="element"/> or <paramref name="color"/> are <see langword="null"/>.</exception>
	/// <returns>A <see cref="Task"/> that will finish after the animation is complete, or if the animation was overridden by another animation</returns>
	public static Task<bool> TextColorTo(this InputView element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			// since the element is possibly not an ITextStyle element that has TextColor. We use Argument Exception rather than ArgumentNullException
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// Transparent start means every channel fades up from zero when no color was set.
		if (element.TextColor is null)
		{
			element.TextColor = Colors.Transparent;
		}

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			animation.Add(0, 1, TextColorRedAnimation(element, color.Red));
			animation.Add(0, 1, TextColorGreenAnimation(element, color.Green));
			animation.Add(0, 1, TextColorBlueAnimation(element, color.Blue));
			animation.Add(0, 1, TextColorAlphaAnimation(element, color.Alpha));

			// Mimic background color transition
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) =>
			{
				// The task result does not reflect the finished callback's arguments.
				animationCompletionSource.SetResult(true);
			});
		}
		catch (ArgumentException e)
		{
			Trace.WriteLine($"{e.GetType().Name} thrown in {typeof(ColorAnimationExtensions_InputView).FullName}: {e.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}
	
	internal static Animation TextColorRedAnimation(InputView element, float targetRed)
		=> new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

	internal static Animation TextColorGreenAnimation(InputView element, float targetGreen)
		=> new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

	internal static Animation TextColorBlueAnimation(InputView element, float targetBlue)
		=> new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

	internal static Animation TextColorAlphaAnimation(InputView element, float targetAlpha)
		=> new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);	
}


/// <summary>
/// Same steps as the Button version, applied to a Label's text color.
/// </summary>
static class ColorAnimationExtensions_Label
{
	/// <summary>
	/// Animate the text color from the current value of <paramref name="element" /> to <paramref name="color" />.
	/// </summary>
	/// <param name="element">The view <see langword="this" /> extension logic is applied to.</param>
	/// <param name="color">The target color.</param>
	/// <param name="rate">The amount of time, in milliseconds, between each update event. The default is 16 milliseconds.</param>
	/// <param name="length">The amount of time, in milliseconds, the animation takes. The default is 250 milliseconds.</param>
	/// <param name="easing">The <see cref="Easing" /> used with the animation. The default value is <see langword="null" />, which represents a linear easing function.</param>
	/// <exception cref="ArgumentNullException">Thrown when either <paramref name="element"/> or <paramref name="color"/> are <see langword="null"/>.</exception>
	/// <returns>A <see cref="Task"/> that will finish after the animation is complete, or if the animation was overridden by another animation</returns>
	public static Task<bool> TextColorTo(this Label element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			// since the element is possibly not an ITextStyle element that has TextColor. We use Argument Exception rather than ArgumentNullException
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// The substitution writes TextColor on the Label before any animation runs, so the control
		// shows transparent text at once.
		if (element.TextColor is null)
		{
			element.TextColor = Colors.Transparent;
		}

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			animation.Add(0, 1, TextColorRedAnimation(element, color.Red));
			animation.Add(0, 1, TextColorGreenAnimation(element, color.Green));
			animation.Add(0, 1, TextColorBlueAnimation(element, color.Blue));
			animation.Add(0, 1, TextColorAlphaAnimation(element, color.Alpha));

			// Mimic background color transition
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) =>
			{
				// Completes the task with true when the finished callback runs.
				animationCompletionSource.SetResult(true);
			});
		}
		catch (ArgumentException e)
		{
			Trace.WriteLine($"{e.GetType().Name} thrown in {typeof(ColorAnimationExtensions_Label).FullName}: {e.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}
	
	internal static Animation TextColorRedAnimation(Label element, float targetRed)
		=> new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

	internal static Animation TextColorGreenAnimation(Label element, float targetGreen)
		=> new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

	internal static Animation TextColorBlueAnimation(Label element, float targetBlue)
		=> new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

	internal static Animation TextColorAlphaAnimation(Label element, float targetAlpha)
		=> new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);	
}


/// <summary>
/// Same steps as the Button version, applied to a Picker's text color.
/// </summary>
static class ColorAnimationExtensions_Picker
{
	/// <summary>
	/// Animate the text color from the current value of <paramref name="element" /> to <paramref name="color" />.
	/// </summary>
	/// <param name="element">The view <see langword="this" /> extension logic is applied to.</param>
	/// <param name="color">The target color.</param>
	/// <param name="rate">The amount of time, in milliseconds, between each update event. The default is 16 milliseconds.</param>
	/// <param name="length">The amount of time, in milliseconds, the animation takes. The default is 250 milliseconds.</param>
	/// <param name="easing">The <see cref="Easing" /> used with the animation. The default value is <see langword="null" />, which represents a linear easing function.</param>
	/// <exception cref="ArgumentNullException">Thrown when either <paramref name="element"/> or <paramref name="color"/> are <see langword="null"/>.</exception>
	/// <returns>A <see cref="Task"/> that will finish after the animation is complete, or if the animation was overridden by another animation</returns>
	public static Task<bool> TextColorTo(this Picker element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			// since the element is possibly not an ITextStyle element that has TextColor. We use Argument Exception rather than ArgumentNullException
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// A missing color becomes transparent before the start values are captured.
		if (element.TextColor is null)
		{
			element.TextColor = Colors.Transparent;
		}

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			animation.Add(0, 1, TextColorRedAnimation(element, color.Red));
			animation.Add(0, 1, TextColorGreenAnimation(element, color.Green));
			animation.Add(0, 1, TextColorBlueAnimation(element, color.Blue));
			animation.Add(0, 1, TextColorAlphaAnimation(element, color.Alpha));

			// Mimic background color transition
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) =>
			{
				// True is set whenever the callback runs, regardless of its arguments.
				animationCompletionSource.SetResult(true);
			});
		}
		catch (ArgumentException e)
		{
			Trace.WriteLine($"{e.GetType().Name} thrown in {typeof(ColorAnimationExtensions_Picker).FullName}: {e.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}
	
	internal static Animation TextColorRedAnimation(Picker element, float targetRed)
		=> new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

	internal static Animation TextColorGreenAnimation(Picker element, float targetGreen)
		=> new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

	internal static Animation TextColorBlueAnimation(Picker element, float targetBlue)
		=> new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

	internal static Animation TextColorAlphaAnimation(Picker element, float targetAlpha)
		=> new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);	
}


/// <summary>
/// Same steps as the Button version, applied to a RadioButton's text color.
/// </summary>
static class ColorAnimationExtensions_RadioButton
{
	/// <summary>
	/// Animate the text color from the current value of <paramref name="element" /> to <paramref name="color" />.
	/// </summary>
	/// <param name="element">The view <see langword="this" /> extension logic is applied to.</param>
	/// <param name="color">The target color.</param>
	/// <param name="rate">The amount of time, in milliseconds, between each update event. The default is 16 milliseconds.</param>
	/// <param name="length">The amount of time, in milliseconds, the animation takes. The default is 250 milliseconds.</param>
	/// <param name="easing">The <see cref="Easing" /> used with the animation. The default value is <see langword="null" />, which represents a linear easing function.</param>
	/// <exception cref="ArgumentNullException">Thrown when either <paramref name="element"/> or <paramref name="color"/> are <see langword="null"/>.</exception>
	/// <returns>A <see cref="Task"/> that will finish after the animation is complete, or if the animation was overridden by another animation</returns>
	public static Task<bool> TextColorTo(this RadioButton element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			// since the element is possibly not an ITextStyle element that has TextColor. We use Argument Exception rather than ArgumentNullException
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// The start values come from this substituted color when none was set.
		if (element.TextColor is null)
		{
			element.TextColor = Colors.Transparent;
		}

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			animation.Add(0, 1, TextColorRedAnimation(element, color.Red));
			animation.Add(0, 1, TextColorGreenAnimation(element, color.Green));
			animation.Add(0, 1, TextColorBlueAnimation(element, color.Blue));
			animation.Add(0, 1, TextColorAlphaAnimation(element, color.Alpha));

			// Mimic background color transition
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) =>
			{
				// Completes the task with true once the finished callback runs.
				animationCompletionSource.SetResult(true);
			});
		}
		catch (ArgumentException e)
		{
			Trace.WriteLine($"{e.GetType().Name} thrown in {typeof(ColorAnimationExtensions_RadioButton).FullName}: {e.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}
	
	internal static Animation TextColorRedAnimation(RadioButton element, float targetRed)
		=> new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

	internal static Animation TextColorGreenAnimation(RadioButton element, float targetGreen)
		=> new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

	internal static Animation TextColorBlueAnimation(RadioButton element, float targetBlue)
		=> new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

	internal static Animation TextColorAlphaAnimation(RadioButton element, float targetAlpha)
		=> new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);	
}


/// <summary>
/// Same steps as the Button version, applied to a SearchBar's text color.
/// </summary>
static class ColorAnimationExtensions_SearchBar
{
	/// <summary>
	/// Animate the text color from the current value of <paramref name="element" /> to <paramref name="color" />.
	/// </summary>
	/// <param name="element">The view <see langword="this" /> extension logic is applied to.</param>
	/// <param name="color">The target color.</param>
	/// <param name="rate">The amount of time, in milliseconds, between each update event. The default is 16 milliseconds.</param>
	/// <param name="length">The amount of time, in milliseconds, the animation takes. The default is 250 milliseconds.</param>
	/// <param name="easing">The <see cref="Easing" /> used with the animation. The default value is <see langword="null" />, which represents a linear easing function.</param>
	/// <exception cref="ArgumentNullException">Thrown when either <paramref name="element"/> or <paramref name="color"/> are <see langword="null"/>.</exception>
	/// <returns>A <see cref="Task"/> that will finish after the animation is complete, or if the animation was overridden by another animation</returns>
	public static Task<bool> TextColorTo(this SearchBar element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			// since the element is possibly not an ITextStyle element that has TextColor. We use Argument Exception rather than ArgumentNullException
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// Transparent is used so the channel helpers have a color to read start values from.
		if (element.TextColor is null)
		{
			element.TextColor = Colors.Transparent;
		}

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			animation.Add(0, 1, TextColorRedAnimation(element, color.Red));
			animation.Add(0, 1, TextColorGreenAnimation(element, color.Green));
			animation.Add(0, 1, TextColorBlueAnimation(element, color.Blue));
			animation.Add(0, 1, TextColorAlphaAnimation(element, color.Alpha));

			// Mimic background color transition
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) =>
			{
				// Completes the task with true once the shared handle's finished callback runs.
				animationCompletionSource.SetResult(true);
			});
		}
		catch (ArgumentException e)
		{
			Trace.WriteLine($"{e.GetType().Name} thrown in {typeof(ColorAnimationExtensions_SearchBar).FullName}: {e.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}
	
	internal static Animation TextColorRedAnimation(SearchBar element, float targetRed)
		=> new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

	internal static Animation TextColorGreenAnimation(SearchBar element, float targetGreen)
		=> new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

	internal static Animation TextColorBlueAnimation(SearchBar element, float targetBlue)
		=> new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

	internal static Animation TextColorAlphaAnimation(SearchBar element, float targetAlpha)
		=> new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);	
}
