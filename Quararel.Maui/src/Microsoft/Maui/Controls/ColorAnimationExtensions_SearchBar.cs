using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Graphics;
namespace Microsoft.Maui.Controls;
/// <summary>
/// <see cref="SearchBar"/> <see cref="Color"/> animation extensions
/// </summary>
internal static class ColorAnimationExtensions_SearchBar
{
	/// <summary>
	/// Color animation that sets the <see cref="InputView.TextColor"/> of the <see cref="SearchBar"/>
	/// </summary>
	/// <param name="element"><see cref="SearchBar"/></param>
	/// <param name="color"><see cref="Color"/> to animate to</param>
	/// <param name="rate">The rate of animation ticks (smaller number is faster animation). Defaults to 16</param>
	/// <param name="length">The length of the animation (in millisceconds). Defaults to 250</param>
	/// <param name="easing"><see cref="Easing"/> applied to the animation</param>
	/// <returns>true if animation complete successfully, false otherwise</returns>
	public static Task<bool> TextColorTo(this SearchBar element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not SearchBar)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// The start values are read from TextColor when the channels are built, so it must not be
		// null. Transparent is used as the starting point.
		element.TextColor ??= Colors.Transparent;

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			// Equal 0 to 1 spans make the channels animate in parallel. Each one reads the current
			// colour on every tick and changes only its own part.
			animation.Add(0, 1, targetRedAnimation(element, color.Red));
			animation.Add(0, 1, targetGreenAnimation(element, color.Green));
			animation.Add(0, 1, targetBlueAnimation(element, color.Blue));
			animation.Add(0, 1, targetAlphaAnimation(element, color.Alpha));
			// The task is set true by the finished callback, regardless of its cancelled argument.
			// The defaults produce roughly 15 ticks (250 / 16).
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) => animationCompletionSource.SetResult(true));
		} catch (ArgumentException ex)
		{
			// Only an ArgumentException is swallowed here. It is logged and the task returns
			// false.
			System.Diagnostics.Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_SearchBar).FullName}: {ex.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}

	/// <summary>
	/// The start value is captured when this animation is created.
	/// </summary>
	internal static Animation targetRedAnimation(SearchBar element, float targetRed) =>
		new(value => element.TextColor = element.TextColor.WithRed(value), element.TextColor.Red, targetRed);

	internal static Animation targetGreenAnimation(SearchBar element, float targetGreen) =>
		new(value => element.TextColor = element.TextColor.WithGreen(value), element.TextColor.Green, targetGreen);

	internal static Animation targetBlueAnimation(SearchBar element, float targetBlue) =>
		new(value => element.TextColor = element.TextColor.WithBlue(value), element.TextColor.Blue, targetBlue);

	/// <summary>
	/// The double tick value is cast to match the float parameter of WithAlpha.
	/// </summary>
	internal static Animation targetAlphaAnimation(SearchBar element, float targetAlpha) =>
		new(value => element.TextColor = element.TextColor.WithAlpha((float)value), element.TextColor.Alpha, targetAlpha);
}
