using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Graphics;
using System;
namespace Microsoft.Maui.Controls;
/// <summary>
/// <see cref="Picker"/> <see cref="Color"/> animation extensions
/// </summary>
internal static class ColorAnimationExtensions_Picker
{
	/// <summary>
	/// Color animation that sets the <see cref="Picker.TextColor"/> of the <see cref="Picker"/>
	/// </summary>
	/// <param name="element"><see cref="Picker"/></param>
	/// <param name="color"><see cref="Color"/> to animate to</param>
	/// <param name="rate">The rate of animation ticks (smaller number is faster animation). Defaults to 16</param>
	/// <param name="length">The length of the animation (in millisceconds). Defaults to 250</param>
	/// <param name="easing"><see cref="Easing"/> applied to the animation</param>
	/// <returns>true if animation complete successfully, false otherwise</returns>
	public static Task<bool> TextColorTo(this Picker element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not Picker)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// The channel builders dereference TextColor to get their start values. A missing colour
		// is therefore set to Transparent first.
		element.TextColor ??= Colors.Transparent;

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			// Sharing the 0 to 1 span runs all four channels at once. Every tick reads the latest
			// colour, so the channel updates don't overwrite each other.
			animation.Add(0, 1, targetRedAnimation(element, color.Red));
			animation.Add(0, 1, targetGreenAnimation(element, color.Green));
			animation.Add(0, 1, targetBlueAnimation(element, color.Blue));
			animation.Add(0, 1, targetAlphaAnimation(element, color.Alpha));
			// The cancelled flag is discarded, so the task can only complete as true through this
			// callback. Defaults of 16 and 250 yield about 15 ticks.
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) => animationCompletionSource.SetResult(true));
		} catch (ArgumentException ex)
		{
			// An ArgumentException yields false rather than reaching the caller. Other exception
			// types are not caught.
			System.Diagnostics.Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_Picker).FullName}: {ex.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}

	/// <summary>
	/// The start red is fixed when this animation is created.
	/// </summary>
	internal static Animation targetRedAnimation(Picker element, float targetRed) =>
		new(value => element.TextColor = element.TextColor.WithRed(value), element.TextColor.Red, targetRed);

	internal static Animation targetGreenAnimation(Picker element, float targetGreen) =>
		new(value => element.TextColor = element.TextColor.WithGreen(value), element.TextColor.Green, targetGreen);

	internal static Animation targetBlueAnimation(Picker element, float targetBlue) =>
		new(value => element.TextColor = element.TextColor.WithBlue(value), element.TextColor.Blue, targetBlue);

	/// <summary>
	/// The cast narrows the double tick value to the float that WithAlpha expects.
	/// </summary>
	internal static Animation targetAlphaAnimation(Picker element, float targetAlpha) =>
		new(value => element.TextColor = element.TextColor.WithAlpha((float)value), element.TextColor.Alpha, targetAlpha);
}
