/*
 * Supplies WPF brushes for signal shapes, each setter pairing a Grid with a stored base brush. The
 * solid setter's getBrush returns its stored brush unchanged, while the gradient setter builds a
 * new brush on every call from the stored gradient stops plus its current mode, angle, rotation
 * centre and origin. The set methods only store values, so a change shows up on the next getBrush
 * call.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using LocationSetter;

namespace SignalColor{
    abstract class ColorSetter{
        protected Grid colorSetter;
        protected Brush baseBrush;

        /// <summary>
        /// Subclasses decide whether this hands back the stored brush itself or a freshly built
        /// one.
        /// </summary>
        public abstract Brush getBrush();
        public Grid getSetter(){
            return colorSetter;
        }
    }

    class SolidColorSetter : ColorSetter{

        public SolidColorSetter(Grid colorSetter, SolidColorBrush baseBrush) {
            this.colorSetter = colorSetter;
            this.baseBrush = baseBrush;
        }

        public override Brush getBrush(){
            return baseBrush;
        }

        public void setBaseBrush(SolidColorBrush baseBrush){
            this.baseBrush = baseBrush;
        }
    }

    class NoSolidColorSetter : ColorSetter{

        /// <summary>
        /// False by default, so getBrush yields a radial brush until IsLinear is set to true.
        /// </summary>
        private bool isLinear;
        /// <summary>
        /// Used as a RelativeTransform centre, so it is in fractions of the painted area; the
        /// default (0,0) turns the gradient about the top-left corner, while (0.5,0.5) with angle
        /// 90 turns it a quarter about the middle.
        /// </summary>
        private Point rotationCenter;
        private int angle;
        /// <summary>
        /// Applied only to the radial brush, as its GradientOrigin.
        /// </summary>
        private Point originCenter;

        public NoSolidColorSetter(Grid colorSetter, LinearGradientBrush baseBrush){
            this.colorSetter = colorSetter;
            this.baseBrush = baseBrush;
            this.rotationCenter = new Point();
            this.originCenter = new Point();
            this.angle = 0;
            isLinear = false;
        }

        public override Brush getBrush(){
            GradientBrush brush;
            if (this.isLinear){
                // Both branches cast the base brush to LinearGradientBrush to read its stops.
                brush = new LinearGradientBrush(((LinearGradientBrush)this.baseBrush).GradientStops);
                brush.RelativeTransform = new RotateTransform(this.angle, this.rotationCenter.X, this.rotationCenter.Y);
                return brush;
            }
            brush = new RadialGradientBrush(((LinearGradientBrush)this.baseBrush).GradientStops);
            brush.RelativeTransform = new RotateTransform(this.angle, this.rotationCenter.X, this.rotationCenter.Y);
            ((RadialGradientBrush)brush).GradientOrigin = this.originCenter;
            return brush;
        }

        public bool IsLinear{
            get{
                return this.isLinear;
            }
            set{
                this.isLinear = value;
            }
        }

        public void setAngle(int angle){
            this.angle = angle;
        }

        public void setRotationCenterX(double centerX){
            // Setting X through the field works because Point is a struct stored directly in this
            // field.
            this.rotationCenter.X = centerX;
        }

        public void setRotationCenterY(double centerY){
            this.rotationCenter.Y = centerY;
        }

        public void setOriginCenterX(double centerX){
            this.originCenter.X = centerX;
        }

        public void setOriginCenterY(double centerY){
            this.originCenter.Y = centerY;
        }

        public void setBaseBrush(LinearGradientBrush baseBrush){
            this.baseBrush = baseBrush;
        }
    }
}
