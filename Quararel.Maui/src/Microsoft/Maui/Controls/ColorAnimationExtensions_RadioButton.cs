using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Graphics;
using System;
namespace Microsoft.Maui.Controls;
/// <summary>
/// <see cref="RadioButton"/> <see cref="Color"/> animation extensions
/// </summary>
internal static class ColorAnimationExtensions_RadioButton
{
	/// <summary>
	/// Color animation that sets the <see cref="RadioButton.TextColor"/> of the <see cref="RadioButton"/>
	/// </summary>
	/// <param name="element"><see cref="RadioButton"/></param>
	/// <param name="color"><see cref="Color"/> to animate to</param>
	/// <param name="rate">The rate of animation ticks (smaller number is faster animation). Defaults to 16</param>
	/// <param name="length">The length of the animation (in millisceconds). Defaults to 250</param>
	/// <param name="easing"><see cref="Easing"/> applied to the animation</param>
	/// <returns>true if animation complete successfully, false otherwise</returns>
	public static Task<bool> TextColorTo(this RadioButton element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not RadioButton)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// The channel builders read start values from TextColor, so a null colour is first set to
		// Transparent. The text then fades in from clear.
		element.TextColor ??= Colors.Transparent;

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			// All four channels run in parallel over 0 to 1. Each tick reads the latest TextColor
			// so that concurrent channel writes combine.
			animation.Add(0, 1, targetRedAnimation(element, color.Red));
			animation.Add(0, 1, targetGreenAnimation(element, color.Green));
			animation.Add(0, 1, targetBlueAnimation(element, color.Blue));
			animation.Add(0, 1, targetAlphaAnimation(element, color.Alpha));
			// The finished callback always sets true, ignoring its cancelled flag. The default
			// rate of 16 and length of 250 give about 15 updates.
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) => animationCompletionSource.SetResult(true));
		} catch (ArgumentException ex)
		{
			// Only ArgumentException is caught and reported as false. Other exceptions reach the
			// caller.
			System.Diagnostics.Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_RadioButton).FullName}: {ex.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}

	/// <summary>
	/// The start value is taken at build time, before Commit runs.
	/// </summary>
	internal static Animation targetRedAnimation(RadioButton element, float targetRed) =>
		new(value => element.TextColor = element.TextColor.WithRed(value), element.TextColor.Red, targetRed);

	internal static Animation targetGreenAnimation(RadioButton element, float targetGreen) =>
		new(value => element.TextColor = element.TextColor.WithGreen(value), element.TextColor.Green, targetGreen);

	internal static Animation targetBlueAnimation(RadioButton element, float targetBlue) =>
		new(value => element.TextColor = element.TextColor.WithBlue(value), element.TextColor.Blue, targetBlue);

	/// <summary>
	/// The cast is needed because WithAlpha takes a float while the tick value is a double.
	/// </summary>
	internal static Animation targetAlphaAnimation(RadioButton element, float targetAlpha) =>
		new(value => element.TextColor = element.TextColor.WithAlpha((float)value), element.TextColor.Alpha, targetAlpha);
}
