/*
 * Builds and runs WPF animations on one element: size and opacity animations go into a storyboard,
 * while zoom animations are queued for the element's ScaleTransform. Each builder call records its
 * total length. Start begins the storyboard and applies every zoom to both scale axes. If a
 * callback was set, Start then invokes it on the given scheduler after the longest recorded
 * length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Ralleza.Windows.Core.Mvvm
{
    public class RallezaAnimation
    {
        private readonly FrameworkElement _el;
        private readonly Storyboard _sb;
        /// <summary>
        /// Total length of each animation, including any delay. Only the maximum is used, to time
        /// the completion callback.
        /// </summary>
        private readonly List<TimeSpan> _durations;
        /// <summary>
        /// Kept out of the storyboard because Start applies them directly to the ScaleTransform.
        /// </summary>
        private readonly List<DoubleAnimationBase> _scaleAnimations;

        private Action _completionCallback;
        private TaskScheduler _completionCallbackScheduler;

        public RallezaAnimation(FrameworkElement el)
        {
            _el = el;
            _sb = new Storyboard();
            _durations = new List<TimeSpan>();
            _scaleAnimations = new List<DoubleAnimationBase>();
        }

        public void Start()
        {
            // Begin with _el makes it the target of every storyboard child, since those children
            // set only a property path.
            _sb.Begin(_el);

            if (_scaleAnimations.Any())
            {
                var scaleTransform = _el.RenderTransform as ScaleTransform;
                // A later BeginAnimation on the same property replaces an earlier one, so when
                // several zooms were added, the last one added is the one that runs.
                foreach (var animation in _scaleAnimations)
                {
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
                }
            }

            // The callback is timed with a delay rather than a storyboard event. For example,
            // lengths of 300 ms and 200 ms plus a 200 ms delay give a 400 ms wait.
            if (_completionCallback != null && _durations.Any())
            {
                var maxDuration = _durations.Max();
                Task.Run(async () =>
                {
                    // The wait runs on the thread pool, and ContinueWith then runs the callback on
                    // the supplied scheduler.
                    await Task.Delay(maxDuration);
                }).ContinueWith((_) => _completionCallback(), _completionCallbackScheduler);
            }
        }

        public RallezaAnimation ChangeSizeLinear(TimeSpan duration, double srcWidth, double srcHeight, double destWidth, double destHeight)
        {
            _durations.Add(duration);

            var widthAnimation = new DoubleAnimation
            {
                From = srcWidth,
                To = destWidth,
                Duration = new Duration(duration)
            };

            var heightAnimation = new DoubleAnimation
            {
                From = srcHeight,
                To = destHeight,
                Duration = new Duration(duration)
            };

            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath("Width"));
            Storyboard.SetTargetProperty(heightAnimation, new PropertyPath("Height"));

            _sb.Children.Add(widthAnimation);
            _sb.Children.Add(heightAnimation);

            return this;
        }

        public RallezaAnimation ChangeOpacityLinear(TimeSpan duration, double from, double to)
        {
            _durations.Add(duration);
            var animation = new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = new Duration(duration),
            };

            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));
            _sb.Children.Add(animation);

            return this;
        }

        public RallezaAnimation ZoomInBouncedCentered(TimeSpan duration, TimeSpan? delay = null)
        {
            var scaleTransform = _el.RenderTransform as ScaleTransform;
            if (scaleTransform == null)
            {
                throw new Exception("Scale transform is not set on " + _el.Name);
            }

            // BeginTime pushes the end back by the delay, so 300 ms with a 100 ms delay records
            // 400 ms.
            _durations.Add(duration + (delay ?? TimeSpan.Zero));

            // set center
            scaleTransform.CenterX = _el.RenderSize.Width / 2;
            // The centre uses the current RenderSize, so the element needs a layout pass first. A
            // zero size puts the centre at the top-left corner.
            scaleTransform.CenterY = _el.RenderSize.Height / 2;

            // The scale grows from 0 to 1.5 at the midpoint (FromPercent takes fractions) and
            // settles back to 1, which gives the bounce.
            var animation = new DoubleAnimationUsingKeyFrames
            {
                Duration = new Duration(duration),
                BeginTime = delay ?? TimeSpan.Zero,
                KeyFrames = new DoubleKeyFrameCollection
                {
                    new LinearDoubleKeyFrame
                    {
                        KeyTime = KeyTime.FromPercent(0),
                        Value = 0
                    },
                    new LinearDoubleKeyFrame
                    {
                        KeyTime = KeyTime.FromPercent(0.5),
                        Value = 1.5
                    },
                    new LinearDoubleKeyFrame
                    {
                        KeyTime = KeyTime.FromPercent(1),
                        Value = 1
                    },
                }
            };

            _scaleAnimations.Add(animation);

            return this;
        }

        public RallezaAnimation ZoomOutLinearCentered(TimeSpan duration, TimeSpan? delay = null)
        {
            var scaleTransform = _el.RenderTransform as ScaleTransform;
            if (scaleTransform == null)
            {
                throw new Exception("Scale transform is not set on " + _el.Name);
            }

            _durations.Add(duration + (delay ?? TimeSpan.Zero));

            // set center
            scaleTransform.CenterX = _el.RenderSize.Width / 2;
            scaleTransform.CenterY = _el.RenderSize.Height / 2;

            // The default FillBehavior holds scale 0 after the end, leaving the element invisible.
            var animation = new DoubleAnimation
            {
                Duration = new Duration(duration),
                BeginTime = delay ?? TimeSpan.Zero,
                From = 1,
                To = 0,
            };

            _scaleAnimations.Add(animation);

            return this;
        }

        /// <summary>
        /// A later call replaces both values, and without this call Start schedules nothing.
        /// </summary>
        public RallezaAnimation WithCompletionCallback(Action action, TaskScheduler callbackScheduler)
        {
            _completionCallback = action;
            _completionCallbackScheduler = callbackScheduler;

            return this;
        }
    }
}
