/*
 * Extension methods that append WPF 3D shapes to a MeshGeometry3D (triangles, rectangles, swept
 * cylinders, top half-spheres, smooth cones and thin boxes for line segments), plus one that gives
 * a GeometryModel3D a flat text label. AddRectangle, AddCylinder, AddTopHalfSphere and
 * AddLineSegment build on AddTriangle and so never share vertices, while AddSmoothCone writes
 * indices directly so that it can share them. The mesh methods only append, so several shapes can
 * be combined in one mesh in any order. Tessellation counts left null are derived from the radius.
 */
namespace PRIRORA.GUIUtils.ThreeD
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public static class MeshBuilder
    {
        /// <summary>
        /// Rescales the vector to the given length and keeps its direction, so (3,4,0) at length 10
        /// gives (6,8,0); a zero vector gives NaN components.
        /// </summary>
        private static Vector3D WithLength(this Vector3D vector, double length)
        {
            double scale = length / vector.Length;
            return new Vector3D(vector.X * scale, vector.Y * scale, vector.Z * scale);
        }

        /// <summary>
        /// Appends three fresh positions and indexes them in order, starting at the old position
        /// count, so 6 existing positions give indices 6, 7 and 8; the winding A→B→C decides which
        /// side WPF treats as the front.
        /// </summary>
        public static void AddTriangle(
            this MeshGeometry3D mesh,
            Point3D vertexA,
            Point3D vertexB,
            Point3D vertexC)
        {
            int firstIndex = mesh.Positions.Count;
            mesh.Positions.Add(vertexA);
            mesh.Positions.Add(vertexB);
            mesh.Positions.Add(vertexC);
            mesh.TriangleIndices.Add(firstIndex++);
            mesh.TriangleIndices.Add(firstIndex++);
            mesh.TriangleIndices.Add(firstIndex);
        }

        /// <summary>
        /// Corners go in order around the quad; ABC and CDA keep the same winding and add six
        /// positions, since AddTriangle never reuses any.
        /// </summary>
        public static void AddRectangle(
            this MeshGeometry3D mesh,
            Point3D vertexA,
            Point3D vertexB,
            Point3D vertexC,
            Point3D vertexD)
        {
            mesh.AddTriangle(vertexA, vertexB, vertexC);
            mesh.AddTriangle(vertexC, vertexD, vertexA);
        }

        /// <summary>
        /// Sweeps a tube from endCentre to endCentre + axis between startAngle and endAngle, with
        /// optional fan caps; radius2 sets the far rim, which makes a truncated cone. Each side
        /// facet is two unshared triangles, so the shading is faceted.
        /// </summary>
        public static void AddCylinder(
            this MeshGeometry3D mesh,
            Point3D endCentre,
            Vector3D axis,
            double radius,
            int? numSides = null,
            bool addEndCap1 = false,
            bool addEndCap2 = false,
            double startAngle = 0.0,
            double endAngle = 2.0 * System.Math.PI,
            double? radius2 = null)
        {
            // The default is 256 sides per unit of radius for a full turn, scaled by the swept
            // fraction, so radius 0.5 over π gives 64. For a full turn, a radius below 1/256
            // truncates to 0 sides and nothing is added.
            numSides = numSides ?? (int)(radius * 256.0 * (endAngle - startAngle) / (2.0 * System.Math.PI));
            radius2 = radius2 ?? radius;

            // Both branches give a vector whose dot product with axis is zero, hence perpendicular
            // to it; the Z test uses the first branch only where Z is clearly non-zero. Axis
            // (0,0,1) gives (1,1,0), and the cross product then gives (1,-1,0).
            Vector3D startSideA = ((axis.Z < -0.01) || (axis.Z > 0.01)) ? new Vector3D(axis.Z, axis.Z, -axis.X - axis.Y) : new Vector3D((-axis.Y) - axis.Z, axis.X, axis.X);
            Vector3D startSideB = Vector3D.CrossProduct(startSideA, axis);
            // Scaling both vectors to radius makes cos·A + sin·B trace a circle of that radius in
            // the plane perpendicular to axis.
            startSideA *= radius / startSideA.Length;
            startSideB *= radius / startSideB.Length;
            // The far basis is the near one times radius2/radius, so both rims use the same angles
            // and the side quads stay aligned.
            Vector3D endSideA = startSideA * (radius2.Value / radius);
            Vector3D endSideB = startSideB * (radius2.Value / radius);
            double angleStep = (endAngle - startAngle) / numSides.Value;
            double angle;

            if (addEndCap1)
            {
                angle = startAngle;

                for (int side = 0; side < numSides; ++side)
                {
                    Point3D rimPoint1 = endCentre + (System.Math.Cos(angle) * startSideA) + (System.Math.Sin(angle) * startSideB);
                    angle += angleStep;
                    Point3D rimPoint2 = endCentre + (System.Math.Cos(angle) * startSideA) + (System.Math.Sin(angle) * startSideB);
                    mesh.AddTriangle(endCentre, rimPoint1, rimPoint2);
                }
            }

            if (addEndCap2)
            {
                Point3D otherCentre = endCentre + axis;
                angle = startAngle;

                for (int side = 0; side < numSides; ++side)
                {
                    Point3D rimPoint1 = otherCentre + (System.Math.Cos(angle) * endSideA) + (System.Math.Sin(angle) * endSideB);
                    angle += angleStep;
                    Point3D rimPoint2 = otherCentre + (System.Math.Cos(angle) * endSideA) + (System.Math.Sin(angle) * endSideB);
                    // The rim points are reversed relative to the near cap, so the two caps face
                    // opposite ways along the axis.
                    mesh.AddTriangle(otherCentre, rimPoint2, rimPoint1);
                }
            }

            angle = startAngle;

            // Each step adds one quad as two triangles that share the edge startPoint2–endPoint1;
            // they traverse it in opposite directions, so both wind the same way.
            for (int side = 0; side < numSides; ++side)
            {
                double cos = System.Math.Cos(angle);
                double sin = System.Math.Sin(angle);
                Point3D startPoint1 = endCentre + (cos * startSideA) + (sin * startSideB);
                Point3D endPoint1 = endCentre + (cos * endSideA) + (sin * endSideB) + axis;
                angle += angleStep;
                cos = System.Math.Cos(angle);
                sin = System.Math.Sin(angle);
                Point3D startPoint2 = endCentre + (cos * startSideA) + (sin * startSideB);
                Point3D endPoint2 = endCentre + (cos * endSideA) + (sin * endSideB) + axis;
                mesh.AddTriangle(startPoint1, endPoint1, startPoint2);
                mesh.AddTriangle(startPoint2, endPoint1, endPoint2);
            }
        }

        /// <summary>
        /// Builds the hemisphere above centre with Y as up, as bands running from the pole (phi 0,
        /// at centre.Y + radius) to the equator (phi π/2). Each band is split into slices around Y
        /// from startTheta to endTheta.
        /// </summary>
        public static void AddTopHalfSphere(
            this MeshGeometry3D mesh,
            Point3D centre,
            double radius,
            int? numPhi = null,
            int? numTheta = null,
            double startTheta = 0.0,
            double endTheta = 2.0 * System.Math.PI)
        {
            // The defaults are 128 bands and 256 slices per unit of radius, with the slices scaled
            // by the swept fraction; radius 0.5 gives 64 bands and 128 slices.
            numPhi = numPhi ?? (int)(radius * 128.0);
            numTheta = numTheta ?? (int)(radius * 256.0 * ((endTheta - startTheta) / (2.0 * System.Math.PI)));

            // The steps split the quarter turn from pole to equator, so numPhi 2 gives rings at 0,
            // π/4 and π/2.
            double phiStep = System.Math.PI / (numPhi.Value * 2.0);
            double thetaStep = (endTheta - startTheta) / numTheta.Value;

            double phi = 0.0;
            double ringHeight = radius * System.Math.Cos(phi);
            double ringRadius = radius * System.Math.Sin(phi);
            int phiIndex = 0;

            for (; phiIndex < numPhi; ++phiIndex)
            {
                double nextPhi = phi + phiStep;
                double nextRingHeight = radius * System.Math.Cos(nextPhi);
                double nextRingRadius = radius * System.Math.Sin(nextPhi);
                double theta = startTheta;
                var lowerPoint = new Point3D(centre.X + (ringRadius * System.Math.Cos(theta)), centre.Y + ringHeight, centre.Z + (ringRadius * System.Math.Sin(theta)));
                var upperPoint = new Point3D(centre.X + (nextRingRadius * System.Math.Cos(theta)), centre.Y + nextRingHeight, centre.Z + (nextRingRadius * System.Math.Sin(theta)));
                int thetaIndex = 0;

                // Each slice reuses the previous slice's right edge as its left edge, computes two
                // new points and adds two triangles.
                while (thetaIndex < numTheta)
                {
                    double nextTheta = theta + thetaStep;

                    var nextLowerPoint = new Point3D(centre.X + (ringRadius * System.Math.Cos(nextTheta)), centre.Y + ringHeight, centre.Z + (ringRadius * System.Math.Sin(nextTheta)));
                    var nextUpperPoint = new Point3D(centre.X + (nextRingRadius * System.Math.Cos(nextTheta)), centre.Y + nextRingHeight, centre.Z + (nextRingRadius * System.Math.Sin(nextTheta)));
                    mesh.AddTriangle(lowerPoint, nextUpperPoint, upperPoint);
                    mesh.AddTriangle(lowerPoint, nextLowerPoint, nextUpperPoint);
                    theta = nextTheta;
                    lowerPoint = nextLowerPoint;
                    upperPoint = nextUpperPoint;
                    ++thetaIndex;
                }

                phi = nextPhi;
                ringHeight = nextRingHeight;
                ringRadius = nextRingRadius;
            }
        }

        /// <summary>
        /// Builds a full-turn frustum from radius1 at endCentre to radius2 at endCentre + axis.
        /// Each side rim vertex is shared by its two neighbouring facets, so when the mesh supplies
        /// no normals, WPF's generated normals blend across them and the sides shade smoothly.
        /// </summary>
        public static void AddSmoothCone(
            this MeshGeometry3D mesh,
            Point3D endCentre,
            Vector3D axis,
            double radius1,
            double radius2,
            int? numSides = null,
            bool addEndCap1 = false,
            bool addEndCap2 = false)
        {
            // The default is 256 sides per unit of the larger radius, so radii 0.2 and 0.5 give
            // 128.
            numSides = numSides ?? (int)(System.Math.Max(radius1, radius2) * 256.0);

            // This is the same perpendicular basis as AddCylinder; Vector3D is a value type, so
            // the end pair is a copy that is scaled separately.
            Vector3D startSideA = ((axis.Z < -0.01) || (axis.Z > 0.01)) ? new Vector3D(axis.Z, axis.Z, -axis.X - axis.Y) : new Vector3D((-axis.Y) - axis.Z, axis.X, axis.X);
            Vector3D startSideB = Vector3D.CrossProduct(startSideA, axis);
            Vector3D endSideA = startSideA;
            Vector3D endSideB = startSideB;
            startSideA *= radius1 / startSideA.Length;
            startSideB *= radius1 / startSideB.Length;
            endSideA *= radius2 / endSideA.Length;
            endSideB *= radius2 / endSideB.Length;
            double angleStep = 2.0 * System.Math.PI / numSides.Value;
            double angle;
            int centreIndex;
            int previousIndex;
            int nextIndex;

            // Each cap gets its own centre and rim vertices, so its normals do not blend with the
            // sides at the rim.
            if (addEndCap1)
            {
                centreIndex = mesh.Positions.Count;
                mesh.Positions.Add(endCentre);
                angle = 0.0;

                for (int side = 0; side < numSides; ++side)
                {
                    mesh.Positions.Add(endCentre + (System.Math.Cos(angle) * startSideA) + (System.Math.Sin(angle) * startSideB));
                    angle += angleStep;
                }

                // Starting at the last rim vertex closes the fan; numSides 4 with centre c gives
                // (c,c+4,c+1), (c,c+1,c+2), (c,c+2,c+3) and (c,c+3,c+4).
                previousIndex = mesh.Positions.Count - 1;
                nextIndex = centreIndex + 1;

                for (int side = 0; side < numSides; ++side)
                {
                    mesh.TriangleIndices.Add(centreIndex);
                    mesh.TriangleIndices.Add(previousIndex);
                    mesh.TriangleIndices.Add(nextIndex);
                    previousIndex = nextIndex++;
                }
            }

            if (addEndCap2)
            {
                centreIndex = mesh.Positions.Count;
                var otherCentre = endCentre + axis;
                mesh.Positions.Add(otherCentre);
                angle = 0.0;

                for (int side = 0; side < numSides; ++side)
                {
                    mesh.Positions.Add(otherCentre + (System.Math.Cos(angle) * endSideA) + (System.Math.Sin(angle) * endSideB));
                    angle += angleStep;
                }

                previousIndex = mesh.Positions.Count - 1;
                nextIndex = centreIndex + 1;

                for (int side = 0; side < numSides; ++side)
                {
                    mesh.TriangleIndices.Add(centreIndex);
                    // Swapping the order relative to the near cap makes this cap face the other
                    // way.
                    mesh.TriangleIndices.Add(nextIndex);
                    mesh.TriangleIndices.Add(previousIndex);
                    previousIndex = nextIndex++;
                }
            }

            int firstSideIndex = mesh.Positions.Count;
            angle = 0.0;

            for (int side = 0; side < numSides; ++side)
            {
                Point3D startPoint = endCentre + (System.Math.Cos(angle) * startSideA) + (System.Math.Sin(angle) * startSideB);
                mesh.Positions.Add(startPoint);
                Point3D endPoint = endCentre + axis + (System.Math.Cos(angle) * endSideA) + (System.Math.Sin(angle) * endSideB);
                mesh.Positions.Add(endPoint);
                angle += angleStep;
            }

            // Side vertices alternate between the start rim and the end rim. Starting from the
            // last pair makes the first quad join the last side to the first, and each step
            // advances both pairs by two.
            previousIndex = mesh.Positions.Count - 2;
            nextIndex = previousIndex + 1;

            int startIndex = firstSideIndex;
            int endIndex = startIndex + 1;

            for (int side = 0; side < numSides; ++side)
            {
                mesh.TriangleIndices.Add(previousIndex);
                mesh.TriangleIndices.Add(nextIndex);
                mesh.TriangleIndices.Add(endIndex);
                mesh.TriangleIndices.Add(previousIndex);
                mesh.TriangleIndices.Add(endIndex);
                mesh.TriangleIndices.Add(startIndex);
                previousIndex = startIndex;
                startIndex += 2;
                nextIndex = endIndex;
                endIndex += 2;
            }
        }

        /// <summary>
        /// Builds a box of the given thickness from point1 to point2, with eight corners and twelve
        /// triangles: four long faces, then the two end faces. up must not be parallel to the
        /// segment, or the zero cross product makes WithLength return NaN; the end faces lie square
        /// across the segment only when up is perpendicular to it.
        /// </summary>
        public static void AddLineSegment(
            this MeshGeometry3D mesh,
            Point3D point1,
            Point3D point2,
            Vector3D up,
            double thickness = 0.01)
        {
            Vector3D direction = point2 - point1;
            Vector3D upOffset = WithLength(up, (thickness / 2.0));
            // This offset is perpendicular to both direction and up and is then set to half the
            // thickness, so the two offsets form the square's half-axes.
            Vector3D sideOffset = Vector3D.CrossProduct(direction, upOffset);
            sideOffset = WithLength(sideOffset, (thickness / 2.0));
            Point3D startUpperRight = point1 + upOffset + sideOffset;
            Point3D startLowerRight = point1 - upOffset + sideOffset;
            Point3D startUpperLeft = point1 + upOffset - sideOffset;
            Point3D startLowerLeft = point1 - upOffset - sideOffset;
            Point3D endUpperRight = point2 + upOffset + sideOffset;
            Point3D endLowerRight = point2 - upOffset + sideOffset;
            Point3D endUpperLeft = point2 + upOffset - sideOffset;
            Point3D endLowerLeft = point2 - upOffset - sideOffset;
            mesh.AddTriangle(startUpperRight, startLowerRight, endLowerRight);
            mesh.AddTriangle(startUpperRight, endLowerRight, endUpperRight);
            mesh.AddTriangle(startUpperRight, endUpperRight, endUpperLeft);
            mesh.AddTriangle(startUpperRight, endUpperLeft, startUpperLeft);
            mesh.AddTriangle(startUpperLeft, endUpperLeft, endLowerLeft);
            mesh.AddTriangle(startUpperLeft, endLowerLeft, startLowerLeft);
            mesh.AddTriangle(startLowerLeft, endLowerLeft, endLowerRight);
            mesh.AddTriangle(startLowerLeft, endLowerRight, startLowerRight);
            mesh.AddTriangle(startUpperRight, startUpperLeft, startLowerLeft);
            mesh.AddTriangle(startUpperRight, startLowerLeft, startLowerRight);
            mesh.AddTriangle(endUpperRight, endLowerRight, endLowerLeft);
            mesh.AddTriangle(endUpperRight, endLowerLeft, endUpperLeft);
        }

        /// <summary>
        /// Replaces the model's Geometry and Material with a quad centred on centre and painted by
        /// a VisualBrush of a TextBlock. over and up are used as given, so non-unit vectors stretch
        /// the label.
        /// </summary>
        public static void AddTextLabelReplacing(
            this GeometryModel3D model,
            string text,
            string fontFamily,
            FontWeight fontWeight,
            Brush textColor,
            bool doubleSided,
            double height,
            Point3D centre,
            Vector3D over,
            Vector3D up)
        {
            var diffuseMaterial = new DiffuseMaterial
            {
                Brush = new VisualBrush(
                    new TextBlock(new Run(text))
                    {
                        Foreground = textColor,
                        FontFamily = new FontFamily(fontFamily),
                        FontWeight = fontWeight,
                    })
            };

            // Width allows one height-sized cell per character, so "AB" at height 1 gives width 2
            // and bottomLeft = centre − over − 0.5·up.
            var width = text.Length * height;
            var bottomLeft = centre - (width / 2.0 * over) - (height / 2.0 * up);
            var topLeft = bottomLeft + up * 1.0 * height;
            var bottomRight = bottomLeft + over * width;
            var topRight = bottomLeft + up * 1.0 * height + over * width;

            var labelMesh = new MeshGeometry3D
            {
                Positions = new Point3DCollection
                {
                    bottomLeft,
                    topLeft,
                    bottomRight,
                    topRight,
                },
            };

            // The second copy of the corners lets the back face carry its own texture coordinates.
            if (doubleSided)
            {
                labelMesh.Positions.Add(bottomLeft);
                labelMesh.Positions.Add(topLeft);
                labelMesh.Positions.Add(bottomRight);
                labelMesh.Positions.Add(topRight);
            }

            // The front triangles wind counterclockwise when seen from the side that over × up
            // points to, which WPF treats as the front.
            labelMesh.TriangleIndices.Add(0);
            labelMesh.TriangleIndices.Add(3);
            labelMesh.TriangleIndices.Add(1);
            labelMesh.TriangleIndices.Add(0);
            labelMesh.TriangleIndices.Add(2);
            labelMesh.TriangleIndices.Add(3);

            if (doubleSided)
            {
                // Reversed winding makes this copy the front face when the label is seen from
                // behind.
                labelMesh.TriangleIndices.Add(4);
                labelMesh.TriangleIndices.Add(5);
                labelMesh.TriangleIndices.Add(7);
                labelMesh.TriangleIndices.Add(4);
                labelMesh.TriangleIndices.Add(7);
                labelMesh.TriangleIndices.Add(6);
            }

            // Texture V runs downward, so the top corners get V 0 and the bottom corners V 1,
            // which keeps the text upright.
            labelMesh.TextureCoordinates.Add(new Point(0.0, 1.0));
            labelMesh.TextureCoordinates.Add(new Point(0.0, 0.0));
            labelMesh.TextureCoordinates.Add(new Point(1.0, 1.0));
            labelMesh.TextureCoordinates.Add(new Point(1.0, 0.0));

            if (doubleSided)
            {
                // Mirroring U lets the text read left to right when seen from behind.
                labelMesh.TextureCoordinates.Add(new Point(1.0, 1.0));
                labelMesh.TextureCoordinates.Add(new Point(1.0, 0.0));
                labelMesh.TextureCoordinates.Add(new Point(0.0, 1.0));
                labelMesh.TextureCoordinates.Add(new Point(0.0, 0.0));
            }

            model.Geometry = labelMesh;
            model.Material = diffuseMaterial;
        }
    }
}
