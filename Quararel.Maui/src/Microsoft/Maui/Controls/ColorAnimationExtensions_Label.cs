using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Graphics;
using System;
namespace Microsoft.Maui.Controls;
/// <summary>
/// <see cref="Label"/> <see cref="Color"/> animation extensions
/// </summary>
internal static class ColorAnimationExtensions_Label
{
	/// <summary>
	/// Color animation that sets the <see cref="Label.TextColor"/> of the <see cref="Label"/>
	/// </summary>
	/// <param name="element"><see cref="Label"/></param>
	/// <param name="color"><see cref="Color"/> to animate to</param>
	/// <param name="rate">The rate of animation ticks (smaller number is faster animation). Defaults to 16</param>
	/// <param name="length">The length of the animation (in millisceconds). Defaults to 250</param>
	/// <param name="easing"><see cref="Easing"/> applied to the animation</param>
	/// <returns>true if animation complete successfully, false otherwise</returns>
	public static Task<bool> TextColorTo(this Label element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not Label)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// A null TextColor becomes Transparent, because the channel builders below read its
		// components as start values.
		element.TextColor ??= Colors.Transparent;

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			// The channels are added with the same 0 to 1 range so they animate together. Each
			// callback copies the latest TextColor and changes one channel.
			animation.Add(0, 1, targetRedAnimation(element, color.Red));
			animation.Add(0, 1, targetGreenAnimation(element, color.Green));
			animation.Add(0, 1, targetBlueAnimation(element, color.Blue));
			animation.Add(0, 1, targetAlphaAnimation(element, color.Alpha));
			// The completion result is true even if the callback's cancelled argument is set. The
			// defaults give about 250 / 16 ≈ 15 ticks.
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) => animationCompletionSource.SetResult(true));
		} catch (ArgumentException ex)
		{
			// Only ArgumentException is caught. It is logged and reported as false, not rethrown.
			System.Diagnostics.Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_Label).FullName}: {ex.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}

	/// <summary>
	/// The start value is taken from TextColor at build time.
	/// </summary>
	internal static Animation targetRedAnimation(Label element, float targetRed) =>
		new(value => element.TextColor = element.TextColor.WithRed(value), element.TextColor.Red, targetRed);

	internal static Animation targetGreenAnimation(Label element, float targetGreen) =>
		new(value => element.TextColor = element.TextColor.WithGreen(value), element.TextColor.Green, targetGreen);

	internal static Animation targetBlueAnimation(Label element, float targetBlue) =>
		new(value => element.TextColor = element.TextColor.WithBlue(value), element.TextColor.Blue, targetBlue);

	/// <summary>
	/// WithAlpha needs a float, so the tick value is cast.
	/// </summary>
	internal static Animation targetAlphaAnimation(Label element, float targetAlpha) =>
		new(value => element.TextColor = element.TextColor.WithAlpha((float)value), element.TextColor.Alpha, targetAlpha);
}
