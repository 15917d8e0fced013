using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Graphics;
using System;
namespace Microsoft.Maui.Controls;
/// <summary>
/// <see cref="Entry"/> <see cref="Color"/> animation extensions
/// </summary>
internal static class ColorAnimationExtensions_Entry
{
	/// <summary>
	/// Color animation that sets the <see cref="InputView.TextColor"/> of the <see cref="Entry"/>
	/// </summary>
	/// <param name="element"><see cref="Entry"/></param>
	/// <param name="color"><see cref="Color"/> to animate to</param>
	/// <param name="rate">The rate of animation ticks (smaller number is faster animation). Defaults to 16</param>
	/// <param name="length">The length of the animation (in millisceconds). Defaults to 250</param>
	/// <param name="easing"><see cref="Easing"/> applied to the animation</param>
	/// <returns>true if animation complete successfully, false otherwise</returns>
	public static Task<bool> TextColorTo(this Entry element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
    {
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not Entry)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// Each channel animation reads its start value from TextColor when it is built, so a null
		// colour must be replaced first. Starting from Transparent means the text fades in from
		// fully clear.
		element.TextColor ??= Colors.Transparent;

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			// The four channel animations all span 0 to 1, so they run together. Each tick reads
			// the current TextColor and replaces one channel, so the channels combine on the same
			// colour.
			animation.Add(0, 1, targetRedAnimation(element, color.Red));
			animation.Add(0, 1, targetGreenAnimation(element, color.Green));
			animation.Add(0, 1, targetBlueAnimation(element, color.Blue));
			animation.Add(0, 1, targetAlphaAnimation(element, color.Alpha));
			// The cancelled flag is ignored, so the task reports true whenever the finished
			// callback runs. With the defaults, 250 ms at 16 ms per tick gives about 15 updates.
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) => animationCompletionSource.SetResult(true));
		} catch (ArgumentException ex)
		{
			// Only ArgumentException is turned into a false result. Any other exception still
			// propagates to the caller.
			System.Diagnostics.Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_Entry).FullName}: {ex.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}

	/// <summary>
	/// The start value is captured here, once, and not on each tick.
	/// </summary>
	internal static Animation targetRedAnimation(Entry element, float targetRed) =>
		new(value => element.TextColor = element.TextColor.WithRed(value), element.TextColor.Red, targetRed);

	internal static Animation targetGreenAnimation(Entry element, float targetGreen) =>
		new(value => element.TextColor = element.TextColor.WithGreen(value), element.TextColor.Green, targetGreen);

	internal static Animation targetBlueAnimation(Entry element, float targetBlue) =>
		new(value => element.TextColor = element.TextColor.WithBlue(value), element.TextColor.Blue, targetBlue);

	/// <summary>
	/// WithAlpha takes a float, so the double tick value is narrowed.
	/// </summary>
	internal static Animation targetAlphaAnimation(Entry element, float targetAlpha) =>
		new(value => element.TextColor = element.TextColor.WithAlpha((float)value), element.TextColor.Alpha, targetAlpha);
}
