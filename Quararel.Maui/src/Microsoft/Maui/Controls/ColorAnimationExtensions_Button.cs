using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Graphics;
using System;
namespace Microsoft.Maui.Controls;
/// <summary>
/// <see cref="Button"/> <see cref="Color"/> animation extensions
/// </summary>
internal static class ColorAnimationExtensions_Button
{
	/// <summary>
	/// Color animation that sets the <see cref="Button.TextColor"/> of the <see cref="Button"/>
	/// </summary>
	/// <param name="element"><see cref="Button"/></param>
	/// <param name="color"><see cref="Color"/> to animate to</param>
	/// <param name="rate">The rate of animation ticks (smaller number is faster animation). Defaults to 16</param>
	/// <param name="length">The length of the animation (in millisceconds). Defaults to 250</param>
	/// <param name="easing"><see cref="Easing"/> applied to the animation</param>
	/// <returns>true if animation complete successfully, false otherwise</returns>
	public static Task<bool> TextColorTo(this Button element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not Button)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// The start value of every channel is read from TextColor, so null is replaced by
		// Transparent before any builder runs.
		element.TextColor ??= Colors.Transparent;

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			// All channels span 0 to 1 and run concurrently. Each callback rebuilds the colour
			// from the current TextColor with one channel changed.
			animation.Add(0, 1, targetRedAnimation(element, color.Red));
			animation.Add(0, 1, targetGreenAnimation(element, color.Green));
			animation.Add(0, 1, targetBlueAnimation(element, color.Blue));
			animation.Add(0, 1, targetAlphaAnimation(element, color.Alpha));
			// The finished callback sets true and ignores its cancelled argument. At rate 16 and
			// length 250 there are about 15 updates.
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) => animationCompletionSource.SetResult(true));
		} catch (ArgumentException ex)
		{
			// An ArgumentException is logged and ends the task as false. Anything else propagates.
			System.Diagnostics.Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_Button).FullName}: {ex.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}

	/// <summary>
	/// The start value is read here, at build time, not on each tick.
	/// </summary>
	internal static Animation targetRedAnimation(Button element, float targetRed) =>
		new(value => element.TextColor = element.TextColor.WithRed(value), element.TextColor.Red, targetRed);

	internal static Animation targetGreenAnimation(Button element, float targetGreen) =>
		new(value => element.TextColor = element.TextColor.WithGreen(value), element.TextColor.Green, targetGreen);

	internal static Animation targetBlueAnimation(Button element, float targetBlue) =>
		new(value => element.TextColor = element.TextColor.WithBlue(value), element.TextColor.Blue, targetBlue);

	/// <summary>
	/// WithAlpha takes a float, hence the cast from the double tick value.
	/// </summary>
	internal static Animation targetAlphaAnimation(Button element, float targetAlpha) =>
		new(value => element.TextColor = element.TextColor.WithAlpha((float)value), element.TextColor.Alpha, targetAlpha);
}
