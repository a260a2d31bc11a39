/*
 * Shows pictures and switches between them with a chosen animated transition. Picture wraps a URI
 * string and StreamPicture wraps an ImageBrush; PicTransition sets either one as the content of
 * the inner control, and that control runs its current transition. The transition is taken from
 * the "Transitions" array resource by the enum's ordinal, so enum order must match the array
 * order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelmeVik.PicTransitionLib
{
    public class Picture
    {
        private readonly string _uri;
        public Picture(string uri)
        {
            _uri = uri;
        }

        public string Uri
        {
            get { return _uri; }
        }
    }

    public class StreamPicture
    {
        private readonly ImageBrush _pic;

        public StreamPicture(ImageBrush pic)
        {
            _pic = pic;
        }

        public ImageBrush Pic
        {
            get { return _pic; }
        }
    }

    /// <summary>
    /// PicTransitionControl.xaml 的交互逻辑
    /// </summary>
    public partial class PicTransitionControl
    {
        public event EventHandler OnTransitionEnded;
        /// <summary>
        /// Starts as Base, ordinal 0, so the constructor selects the first transition in the array.
        /// </summary>
        private TransitionTpye _Transition;
        public enum TransitionTpye
        {
            Base,
            Fade,
            FadeWipe2,
            Melt,
            HorizontalWipe,
            VerticalWipe,
            DiagonalWipe,
            RotateWipe,
            DoubleRotateWipe,
            VerticalBlinds,
            HorizontalBlinds,
            Diamonds,
            Checkerboard,
            Roll,
            Dots,
            FadeAndGrow,
            TranslateTransition2D,
            Flip3D,
            Door3D,
            Rotate3D,
            Spin3D,
            Explosion3D,
            Page
        };


        public PicTransitionControl()
        {
            InitializeComponent();

            myControl.OnTransitionEnded += myControl_OnTransitionEnded;
            // Lets transitions draw beyond the control's bounds.
            ClipToBounds = false;

            myControl.Transition = ((PixelLab.Wpf.Transitions.Transition[]) Resources["Transitions"])[(int) _Transition];
        }

        void myControl_OnTransitionEnded(object sender, EventArgs e)
        {
            // Relays the inner control's event with this control as sender and null arguments.
            if (OnTransitionEnded != null)
                OnTransitionEnded(this, null);
        }

        public TransitionTpye Transition
        {
            get { return _Transition; }
            set
            {
                // Skips the resource lookup when the value is unchanged.
                if (_Transition == value)
                    return;

                _Transition = value;
                myControl.Transition = ((PixelLab.Wpf.Transitions.Transition[]) Resources["Transitions"])[(int) _Transition];
            }
        }

        public void PicTransition(Picture pic)
        {
            myControl.Content = pic;
        }

        public void PicTransition(StreamPicture pic)
        {
            myControl.Content = pic;
        }
    }
}
