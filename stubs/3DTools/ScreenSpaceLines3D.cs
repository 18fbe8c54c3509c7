// Stand-in for 3DTools' ScreenSpaceLines3D. It draws each pair of Points as a thin bar of that
// Color, Thickness units wide in model space, and draws it again when Points or one of its items
// changes.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace _3DTools
{
    public class ScreenSpaceLines3D : ModelVisual3D
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Color), typeof(ScreenSpaceLines3D), new PropertyMetadata(Colors.White, OnLineChanged));

        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
            "Thickness", typeof(double), typeof(ScreenSpaceLines3D), new PropertyMetadata(1.0, OnLineChanged));

        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
            "Points", typeof(Point3DCollection), typeof(ScreenSpaceLines3D), new PropertyMetadata(null, OnLineChanged));

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        /// <summary>
        /// Each pair of points is one line.
        /// </summary>
        public Point3DCollection Points
        {
            get { return (Point3DCollection)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        /// <summary>
        /// Also called when an item of Points changes, since the collection is a Freezable.
        /// </summary>
        private static void OnLineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScreenSpaceLines3D)d).Redraw();
        }

        /// <summary>
        /// Each line is two crossed quads, so that it shows from every side.
        /// </summary>
        private void Redraw()
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            Point3DCollection points = Points;
            for (int i = 0; points != null && i + 1 < points.Count; i += 2)
            {
                Vector3D along = points[i + 1] - points[i];
                Vector3D side = Vector3D.CrossProduct(along, new Vector3D(0, 0, 1));
                if (side.LengthSquared == 0)
                    side = Vector3D.CrossProduct(along, new Vector3D(0, 1, 0));
                Vector3D up = Vector3D.CrossProduct(along, side);
                side.Normalize();
                up.Normalize();
                foreach (Vector3D width in new Vector3D[] { side * Thickness / 2, up * Thickness / 2 })
                {
                    int n = mesh.Positions.Count;
                    mesh.Positions.Add(points[i] - width);
                    mesh.Positions.Add(points[i] + width);
                    mesh.Positions.Add(points[i + 1] + width);
                    mesh.Positions.Add(points[i + 1] - width);
                    foreach (int k in new int[] { 0, 1, 2, 0, 2, 3 })
                        mesh.TriangleIndices.Add(n + k);
                }
            }
            Material material = new EmissiveMaterial(new SolidColorBrush(Color));
            GeometryModel3D model = new GeometryModel3D(mesh, material);
            model.BackMaterial = material;
            Content = model;
        }
    }
}
