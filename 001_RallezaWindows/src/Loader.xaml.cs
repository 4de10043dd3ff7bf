/*
 * Draws a spinner of twelve rounded bars around a shared center and animates each bar's opacity on
 * a two-second loop, shifted in phase per bar. The Spin property starts or stops all twelve
 * storyboards together, whether it is set through the setter or by a binding.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using Ralleza.Windows.ViewModels;

namespace Ralleza.Windows
{
    public partial class Loader : UserControl
    {
        public static readonly DependencyProperty SpinProperty =
            DependencyProperty.Register(nameof(Spin), typeof(bool), typeof(Loader),
            new PropertyMetadata(false, OnSpinChanged));
        public bool Spin
        {
            get { return (bool)GetValue(SpinProperty); }
            // Bindings and styles call SetValue directly and skip this setter, so OnSpinChanged
            // also passes changes to SpinPropertyChanged.
            set {
                SpinPropertyChanged(value);
                SetValue(SpinProperty, value);
            }
        }

        private readonly List<Storyboard> _storyBoards = new List<Storyboard>();
        public Loader()
        {
            InitializeComponent();

            // The fill is read from the theme once here, and nothing in this class changes it
            // afterwards.
            var color = ViewModelLocator.Instance.ApplicationViewModel.Theme.LoaderTheme.Color;

            var canvas = svg3746;

            for (var j = 0; j < 12; j++)
            {
                var rect = new Rectangle
                {
                    Width = 6,
                    Height = 12,
                    RadiusX = 9.4,
                    RadiusY = 4.8,
                    Fill = color
                };

                var opacityAnimation = new DoubleAnimationUsingKeyFrames
                {
                    RepeatBehavior = RepeatBehavior.Forever,
                    Duration = TimeSpan.FromSeconds(2),
                };

                for (var i = 0; i < 13; i++)
                {
                    // Bar j is fully opaque where (i + j) % 12 is 0 and one twelfth dimmer each
                    // step after that; for example, j = 3 starts at 0.75 and peaks at i = 9. The
                    // thirteenth frame, at 100%, repeats the first value so the loop wraps without
                    // a jump.
                    var opacity = 1.0 / 12.0 * (12 - (i + j) % 12);
                    var keyTime = KeyTime.FromPercent(1.0 / 12 * i);
                    opacityAnimation.KeyFrames.Add(new LinearDoubleKeyFrame
                    {
                        KeyTime = keyTime,
                        Value = opacity
                    });
                }

                Storyboard.SetTarget(opacityAnimation, rect);
                Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(OpacityProperty));
                var storyboard = new Storyboard();
                storyboard.Children.Add(opacityAnimation);
                _storyBoards.Add(storyboard);

                var item = new Canvas
                {
                    RenderTransform = new RotateTransform
                    {
                        Angle = j * 30,
                        CenterX = 50,
                        CenterY = 50,
                    }
                };

                item.Children.Add(rect);
                // A left of 47 with a width of 6 centers the bar on x = 50, the rotation center,
                // so the 30-degree steps spread the bars evenly around (50, 50).
                Canvas.SetLeft(rect, 47);
                Canvas.SetTop(rect, 24);

                canvas.Children.Add(item);
            }

            // Any change made before the storyboards were built found an empty list, so the
            // current value is applied here.
            SpinPropertyChanged(Spin);
        }

        private static void OnSpinChanged(DependencyObject src, DependencyPropertyChangedEventArgs e)
        {
            (src as Loader).SpinPropertyChanged((bool)e.NewValue);
        }

        public void SpinPropertyChanged(bool value)
        {
            foreach (var item in _storyBoards)
            {
                if (value)
                {
                    item.Begin();
                }
                else
                {
                    item.Stop();
                }
            }
        }
    }
}
