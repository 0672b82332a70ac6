/*
 * Builds and applies 4×4 WPF Matrix3D transforms in the row-vector convention: a point is
 * multiplied as v × M, translation sits in OffsetX/Y/Z, and the fourth column (M14, M24, M34, M44)
 * produces w. Players build a Y rotation from their heading and push a local offset through
 * ApplyMatrixToVector to get a world-space step. ApplyMatrixToMatrix chains transforms, while
 * CreateProjection and TransformTo2D map a view-space point to screen pixels plus a depth. The
 * rotation builders take radians.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Soccer_World_Cup.Components 
{
	
/// <summary>
/// A series of utility methods for dealing with 3D Matrices and Vectors. Including translations and rotations.
/// </summary>
public static class MatrixUtility 
{
	
	/// <summary>
	/// Every field is set explicitly, so the result never relies on what a default Matrix3D holds.
	/// </summary>
	public static Matrix3D CreateIdentity()
	{
		Matrix3D returnResult = new Matrix3D();
		
		returnResult.M11 = 1;
		returnResult.M12 = 0;
		returnResult.M13 = 0;
		returnResult.M14 = 0;
		returnResult.M21 = 0;
		returnResult.M22 = 1;
		returnResult.M23 = 0;
		returnResult.M24 = 0;
		returnResult.M31 = 0;
		returnResult.M32 = 0;
		returnResult.M33 = 1;
		returnResult.M34 = 0;
		returnResult.OffsetX = 0;
		returnResult.OffsetY = 0;
		returnResult.OffsetZ = 0;
		returnResult.M44 = 1;
		
		return returnResult;
	}
	
	public static Matrix3D CreateTranslation(double x, double y, double z)
	{
		Matrix3D returnResult = new Matrix3D();
		
		returnResult.M11 = 1;
		returnResult.M12 = 0;
		returnResult.M13 = 0;
		returnResult.M14 = 0;
		returnResult.M21 = 0;
		returnResult.M22 = 1;
		returnResult.M23 = 0;
		returnResult.M24 = 0;
		returnResult.M31 = 0;
		returnResult.M32 = 0;
		returnResult.M33 = 1;
		returnResult.M34 = 0;
		returnResult.OffsetX = x;
		returnResult.OffsetY = y;
		returnResult.OffsetZ = z;
		returnResult.M44 = 1;
		
		return returnResult;
	}
	
	/// <summary>
	/// With row vectors, the point (0, 1, 0) rotated by 90 degrees maps to (0, 0, 1).
	/// </summary>
	public static Matrix3D CreateRotationX(double radians)
	{
		Matrix3D returnResult = new Matrix3D();
		
		double s = Math.Sin(radians);
		double c = Math.Cos(radians);

		returnResult.M11 = 1;
		returnResult.M12 = 0;
		returnResult.M13 = 0;
		returnResult.M14 = 0;
		returnResult.M21 = 0;
		returnResult.M22 = c;
		returnResult.M23 = s;
		returnResult.M24 = 0;
		returnResult.M31 = 0;
		returnResult.M32 = -s;
		returnResult.M33 = c;
		returnResult.M34 = 0;
		returnResult.OffsetX = 0;
		returnResult.OffsetY = 0;
		returnResult.OffsetZ = 0;
		returnResult.M44 = 1;
		
		return returnResult;
	}
	
	/// <summary>
	/// A forward offset (0, 0, d) at 90 degrees becomes (d, 0, 0), since x' = x·cos + z·sin and z'
	/// = z·cos - x·sin; heading 0 faces +Z and growing angles swing toward +X.
	/// </summary>
	public static Matrix3D CreateRotationY(double radians)
	{
		Matrix3D returnResult = new Matrix3D();
		
		double s = Math.Sin(radians);
		double c = Math.Cos(radians);
		
		returnResult.M11 = c;
		returnResult.M12 = 0;
		returnResult.M13 = -s;
		returnResult.M14 = 0;
		returnResult.M21 = 0;
		returnResult.M22 = 1;
		returnResult.M23 = 0;
		returnResult.M24 = 0;
		returnResult.M31 = s;
		returnResult.M32 = 0;
		returnResult.M33 = c;
		returnResult.M34 = 0;
		returnResult.OffsetX = 0;
		returnResult.OffsetY = 0;
		returnResult.OffsetZ = 0;
		returnResult.M44 = 1;
		
		return returnResult;
	}
	
	/// <summary>
	/// The point (1, 0, 0) rotated by 90 degrees maps to (0, 1, 0).
	/// </summary>
	public static Matrix3D CreateRotationZ(double radians)
	{
		Matrix3D returnResult = new Matrix3D();
		
		double s = Math.Sin(radians);
		double c = Math.Cos(radians);

		returnResult.M11 = c;
		returnResult.M12 = s;
		returnResult.M13 = 0;
		returnResult.M14 = 0;
		returnResult.M21 = -s;
		returnResult.M22 = c;
		returnResult.M23 = 0;
		returnResult.M24 = 0;
		returnResult.M31 = 0;
		returnResult.M32 = 0;
		returnResult.M33 = 1;
		returnResult.M34 = 0;
		returnResult.OffsetX = 0;
		returnResult.OffsetY = 0;
		returnResult.OffsetZ = 0;
		returnResult.M44 = 1;
		
		return returnResult;
	}
	
	public static Matrix3D CreateScale(double x, double y, double z)
	{
		Matrix3D returnResult = new Matrix3D();
		
		returnResult.M11 = x;
		returnResult.M12 = 0;
		returnResult.M13 = 0;
		returnResult.M14 = 0;
		returnResult.M21 = 0;
		returnResult.M22 = y;
		returnResult.M23 = 0;
		returnResult.M24 = 0;
		returnResult.M31 = 0;
		returnResult.M32 = 0;
		returnResult.M33 = z;
		returnResult.M34 = 0;
		returnResult.OffsetX = 0;
		returnResult.OffsetY = 0;
		returnResult.OffsetZ = 0;
		returnResult.M44 = 1;
		
		return returnResult;
	}

	/// <summary>
	/// Returns the plain product a × b. With row vectors, transforming by the result equals
	/// transforming by a and then by b, so order matters: scale then translate is
	/// ApplyMatrixToMatrix(scale, translation).
	/// </summary>
	public static Matrix3D ApplyMatrixToMatrix(Matrix3D a, Matrix3D b)
	{
		Matrix3D newMatrix = new Matrix3D();
	
		newMatrix.M11 = (a.M11 * b.M11) + (a.M12 * b.M21) + (a.M13 * b.M31) + (a.M14 * b.OffsetX);
        newMatrix.M12 = (a.M11 * b.M12) + (a.M12 * b.M22) + (a.M13 * b.M32) + (a.M14 * b.OffsetY);
        newMatrix.M13 = (a.M11 * b.M13) + (a.M12 * b.M23) + (a.M13 * b.M33) + (a.M14 * b.OffsetZ);
        newMatrix.M14 = (a.M11 * b.M14) + (a.M12 * b.M24) + (a.M13 * b.M34) + (a.M14 * b.M44);
        newMatrix.M21 = (a.M21 * b.M11) + (a.M22 * b.M21) + (a.M23 * b.M31) + (a.M24 * b.OffsetX);
        newMatrix.M22 = (a.M21 * b.M12) + (a.M22 * b.M22) + (a.M23 * b.M32) + (a.M24 * b.OffsetY);
        newMatrix.M23 = (a.M21 * b.M13) + (a.M22 * b.M23) + (a.M23 * b.M33) + (a.M24 * b.OffsetZ);
        newMatrix.M24 = (a.M21 * b.M14) + (a.M22 * b.M24) + (a.M23 * b.M34) + (a.M24 * b.M44);
        newMatrix.M31 = (a.M31 * b.M11) + (a.M32 * b.M21) + (a.M33 * b.M31) + (a.M34 * b.OffsetX);
        newMatrix.M32 = (a.M31 * b.M12) + (a.M32 * b.M22) + (a.M33 * b.M32) + (a.M34 * b.OffsetY);
        newMatrix.M33 = (a.M31 * b.M13) + (a.M32 * b.M23) + (a.M33 * b.M33) + (a.M34 * b.OffsetZ);
        newMatrix.M34 = (a.M31 * b.M14) + (a.M32 * b.M24) + (a.M33 * b.M34) + (a.M34 * b.M44);
        // The Offset fields form the fourth row, so they combine exactly as M41 to M43 would in a
        // textbook product.
        newMatrix.OffsetX = (a.OffsetX * b.M11) + (a.OffsetY * b.M21) + (a.OffsetZ * b.M31) + (a.M44 * b.OffsetX);
        newMatrix.OffsetY = (a.OffsetX * b.M12) + (a.OffsetY * b.M22) + (a.OffsetZ * b.M32) + (a.M44 * b.OffsetY);
        newMatrix.OffsetZ = (a.OffsetX * b.M13) + (a.OffsetY * b.M23) + (a.OffsetZ * b.M33) + (a.M44 * b.OffsetZ);
        newMatrix.M44 = (a.OffsetX * b.M14) + (a.OffsetY * b.M24) + (a.OffsetZ * b.M34) + (a.M44 * b.M44);
		
		
		return newMatrix;
	}
	
	/// <summary>
	/// Projects a point to screen pixels. Only x, y and w are computed; the returned Z carries w,
	/// which for a CreateProjection matrix equals the input z and so orders points by depth.
	/// </summary>
	public static Vector3 TransformTo2D(Vector3 v, Matrix3D m, Size screen)
	{
		Vector3 result = new Vector3();
		
        // Transform the vector as usual
		double xPrime = m.M11 * v.X + m.M21 * v.Y + m.M31 * v.Z + m.OffsetX;
        double yPrime = m.M12 * v.X + m.M22 * v.Y + m.M32 * v.Z + m.OffsetY;
        double wPrime = m.M14 * v.X + m.M24 * v.Y + m.M34 * v.Z + m.M44;
		
		// Perform perspective division
		double xBuffer = 0;
		double yBuffer = 0;
		
		// With w of zero the divide is skipped and the normalized position stays at 0, 0, which
		// lands at the screen centre.
		if (wPrime != 0)
		{
			xBuffer = xPrime / wPrime;
	        yBuffer = yPrime / wPrime;

		}

	    // Apply viewport transform
	    result.X = (1 + xBuffer) * (screen.Width * 0.5);
	    result.Y = (1 - yBuffer) * (screen.Height * 0.5);
		result.Z = wPrime; // This is actually the depth
		
		return result;
	}
	
	/// <summary>
	/// X and Y are scaled by a fixed 2, and depth is mapped so that after the divide by w a point
	/// at nearPlane gets 0 and one at farPlane gets 1: with near 1 and far 101, Q = 1.01 and z =
	/// 101 gives 1.01 * (1 - 1/101) = 1.
	/// </summary>
	public static Matrix3D CreateProjection(double fov, double aspect, double nearPlane, double farPlane)
	{
        double Q = farPlane / (farPlane - nearPlane);

        Matrix3D returnResult = CreateIdentity();
        returnResult.M11 = 2;
		returnResult.M22 = 2;
        returnResult.M33 = Q;
        // M34 = 1 together with M44 = 0 makes w equal the incoming z, which the perspective divide
        // then uses.
        returnResult.M34 = 1;
        returnResult.OffsetZ = -Q * nearPlane;
        returnResult.M44 = 0;
		
		return returnResult;
	}

	public static Vector3 ApplyMatrixToVector(Vector3 v, Matrix3D m)
	{
		double w;
		
		// The copy is needed because v.X is overwritten before v.Y and v.Z are computed from the
		// original X.
		Vector3 vToTransform = new Vector3(v.X, v.Y, v.Z);
		
		v.X = ((vToTransform.X * m.M11) + (vToTransform.Y * m.M21) + (vToTransform.Z * m.M31) + m.OffsetX);
		v.Y = ((vToTransform.X * m.M12) + (vToTransform.Y * m.M22) + (vToTransform.Z * m.M32) + m.OffsetY);
		v.Z = ((vToTransform.X * m.M13) + (vToTransform.Y * m.M23) + (vToTransform.Z * m.M33) + m.OffsetZ);
        w = ((vToTransform.X * m.M14) + (vToTransform.Y * m.M24) + (vToTransform.Z * m.M34) + m.M44);
				
		// For rotation, translation and scale matrices w stays 1, so the divide only changes
		// results for projections; a w of zero skips it.
		if (w != 0)
		{
			v.X /= w;
			v.Y /= w;
			v.Z /= w;
		}
	
		return v;
	}
	
	public static double RadToDeg(double rad) { return 180 / Math.PI * rad; }

	public static double DegToRad(double deg) { return deg * 0.01745329238474369; }

}	
}
