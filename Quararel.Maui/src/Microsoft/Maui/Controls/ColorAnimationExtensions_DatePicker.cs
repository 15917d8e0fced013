using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Graphics;
using System;
namespace Microsoft.Maui.Controls;
/// <summary>
/// <see cref="DatePicker"/> <see cref="Color"/> animation extensions
/// </summary>
internal static class ColorAnimationExtensions_DatePicker
{
	/// <summary>
	/// Color animation that sets the <see cref="DatePicker.TextColor"/> of the <see cref="DatePicker"/>
	/// </summary>
	/// <param name="element"><see cref="DatePicker"/></param>
	/// <param name="color"><see cref="Color"/> to animate to</param>
	/// <param name="rate">The rate of animation ticks (smaller number is faster animation). Defaults to 16</param>
	/// <param name="length">The length of the animation (in millisceconds). Defaults to 250</param>
	/// <param name="easing"><see cref="Easing"/> applied to the animation</param>
	/// <returns>true if animation complete successfully, false otherwise</returns>
	public static Task<bool> TextColorTo(this DatePicker element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not DatePicker)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// Transparent replaces a null TextColor because every channel builder below reads a
		// component of it as the start value.
		element.TextColor ??= Colors.Transparent;

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			// The channels share the 0 to 1 range and run at once. Each tick writes a copy of the
			// current colour with one channel adjusted.
			animation.Add(0, 1, targetRedAnimation(element, color.Red));
			animation.Add(0, 1, targetGreenAnimation(element, color.Green));
			animation.Add(0, 1, targetBlueAnimation(element, color.Blue));
			animation.Add(0, 1, targetAlphaAnimation(element, color.Alpha));
			// The cancelled argument is ignored, so completion through this callback always yields
			// true. With 16 and 250 the animation ticks about 15 times.
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) => animationCompletionSource.SetResult(true));
		} catch (ArgumentException ex)
		{
			// An ArgumentException is logged with this class name and ends the task as false.
			// Other exceptions propagate.
			System.Diagnostics.Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_DatePicker).FullName}: {ex.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}

	/// <summary>
	/// The start red is read from the current colour when this is called.
	/// </summary>
	internal static Animation targetRedAnimation(DatePicker element, float targetRed) =>
		new(value => element.TextColor = element.TextColor.WithRed(value), element.TextColor.Red, targetRed);

	internal static Animation targetGreenAnimation(DatePicker element, float targetGreen) =>
		new(value => element.TextColor = element.TextColor.WithGreen(value), element.TextColor.Green, targetGreen);

	internal static Animation targetBlueAnimation(DatePicker element, float targetBlue) =>
		new(value => element.TextColor = element.TextColor.WithBlue(value), element.TextColor.Blue, targetBlue);

	/// <summary>
	/// WithAlpha takes a float, so the tick value is narrowed from double.
	/// </summary>
	internal static Animation targetAlphaAnimation(DatePicker element, float targetAlpha) =>
		new(value => element.TextColor = element.TextColor.WithAlpha((float)value), element.TextColor.Alpha, targetAlpha);
}
