/*
 * Page changes are animated. The new page replaces the area's content at once, shifted by the
 * area's width, and a 250 ms eased animation moves it back to 0. The old page is dropped without
 * animating out.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Telsavex.Core.Animations
{
    public static class PageTransitionHelper
    {
        /// <summary>Shows the page in the area, sliding in from the right (from the left when going back).</summary>
        public static Task SlideTransitionAsync(ContentControl area, UserControl page, bool isBackward)
        {
            var done = new TaskCompletionSource();
            // ActualWidth is 0 before layout, so the page then shows in place while the animation
            // still runs.
            var slide = new TranslateTransform(isBackward ? -area.ActualWidth : area.ActualWidth, 0);
            page.RenderTransform = slide;
            area.Content = page;

            var animation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(250)) { EasingFunction = new QuadraticEase() };
            // The returned task completes only when this event fires.
            animation.Completed += (_, _) => done.TrySetResult();
            slide.BeginAnimation(TranslateTransform.XProperty, animation);
            return done.Task;
        }
    }
}
