/*
 * Stand-in for Silverlight's storyboards (System.Windows.Media.Animation): Begin sets each
 * animation's final value on its target at once and then raises Completed on the UI queue;
 * nothing is drawn in between.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }

    public class EasingFunctionBase : DependencyObject
    {
        public EasingMode EasingMode { get; set; }
    }

    public sealed class PowerEase : EasingFunctionBase
    {
    }

    public abstract class Timeline : DependencyObject
    {
        public TimeSpan? BeginTime { get; set; }
        public Duration Duration { get; set; }

        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            EventHandler handler = Completed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>The value the animation ends on.</summary>
        internal abstract object FinalValue(object current);
    }

    public sealed class TimelineCollection : Collection<Timeline>
    {
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        private static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), null);
        private static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        private static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        private readonly TimelineCollection _children = new TimelineCollection();
        private int _generation;

        public TimelineCollection Children
        {
            get { return _children; }
        }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.SetValue(TargetProperty, target);
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.SetValue(TargetNameProperty, name);
        }

        public static string GetTargetName(Timeline element)
        {
            return (string)element.GetValue(TargetNameProperty);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.SetValue(TargetPropertyProperty, path);
        }

        public static PropertyPath GetTargetProperty(Timeline element)
        {
            return (PropertyPath)element.GetValue(TargetPropertyProperty);
        }

        /// <summary>
        /// BeginTime, Duration and any EasingFunction are ignored here, while Silverlight honours
        /// all of them.
        /// </summary>
        public void Begin()
        {
            foreach (Timeline child in _children)
            {
                object target = child.GetValue(TargetProperty);
                string name = GetTargetName(child);
                if (target == null && name != null && (child.Scope ?? Scope) != null)
                {
                    (child.Scope ?? Scope).TryGetValue(name, out target);
                }
                if (target == null)
                {
                    throw new InvalidOperationException("Cannot resolve TargetName " + name);
                }
                var property = target.GetType().GetProperty(GetTargetProperty(child).Name);
                property.SetValue(target, XamlLoader.Convert(child.FinalValue(property.GetValue(target)), property.PropertyType));
            }
            int generation = ++_generation;
            UiQueue.Post(() =>
            {
                if (generation == _generation)
                {
                    RaiseCompleted();
                }
            }, 0);
        }

        /// <summary>
        /// Stop only drops a pending Completed, and the values Begin set stay in place, whereas
        /// Silverlight's Stop returns animated properties to their base values.
        /// </summary>
        public void Stop()
        {
            _generation++;
        }

        /// <summary>
        /// Pause has an empty body in this stub, so nothing is held; Silverlight freezes a running
        /// animation at its current value.
        /// </summary>
        public void Pause()
        {
        }

        internal override object FinalValue(object current)
        {
            return current;
        }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public EasingFunctionBase EasingFunction { get; set; }

        internal override object FinalValue(object current)
        {
            // With only From set, this ends on From, whereas Silverlight animates from From back
            // to the property's base value.
            return To ?? From ?? current;
        }
    }

    public class ObjectKeyFrame : DependencyObject
    {
        public TimeSpan KeyTime { get; set; }
        public object Value { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
    }

    public sealed class ObjectKeyFrameCollection : Collection<ObjectKeyFrame>
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        private readonly ObjectKeyFrameCollection _keyFrames = new ObjectKeyFrameCollection();

        public ObjectKeyFrameCollection KeyFrames
        {
            get { return _keyFrames; }
        }

        internal override object FinalValue(object current)
        {
            return _keyFrames.Count == 0 ? current : _keyFrames.OrderBy(frame => frame.KeyTime).Last().Value;
        }
    }
}
