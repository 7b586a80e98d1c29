using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System;

//#################################################################
//  Simple graphics class, designed to hold all the properties that
//  are needed to render the game (ie. camera views, loaded content)
//#################################################################

namespace XNACommon
{
    /// <summary>
    /// Holds many important parameters for game frame drawing.
    /// The base game class holds an instance of this.
    /// </summary>
    public class XNARenderProperties
    {

        //==
        //Core camera parameter set
        //==
        public float mAspectRatio;                                //current mAspectRatio of the window (set in main game Draw method)

        public ContentManager mContent;                           //Set in main game class on launch
        public Matrix mProjection;                              //Current projection matrix
        public Matrix mView;                                    //Current view matrix
        public Matrix mReflectionProjection, mReflectionView;   //Used for backward reflection of objects in view.
        public Matrix mInverseWorldViewProjection;              //Used in shadow calculations
        public Vector3 mUpVector = Vector3.Up;                     //Probably won't change, but it's there nonetheless
        public Vector3 mTargCameraPos, mTargCameraTarget;          //Target for interpolation function
        public Vector3 mCurrCameraPos, mCurrCameraTarget;          //Current position - converges to target
        /// <summary>
        /// Snapshot taken by StoreCameraState. Until it is first called these are all zero, so
        /// RestoreCameraState puts position and target both at the origin.
        /// </summary>
        private Vector3 mTargCameraPosStore; 
        private Vector3 mTargCameraTargetStore; 
        private Vector3 mCurrCameraPosStore; 
        private Vector3 mCurrCameraTargetStore;
        /// <summary>
        /// Only UpdateViewAndProjection keeps this within 10 to 179; the other update methods pass
        /// it on as set. The perspective matrix needs it below 180 degrees.
        /// </summary>
        public float mFov;                                        //Field of view - in degrees
        /// <summary>
        /// Not normalized: its length is the camera-to-target distance times the sine of the angle
        /// to mUpVector, so it is zero when looking straight along the up vector. Only
        /// UpdateViewAndProjection refreshes it.
        /// </summary>
        public Vector3 mCameraRight;                               //Current camera right vector
        /// <summary>
        /// Each UpdateViewAndProjection moves the current values 1/mrTrackRate of the remaining
        /// gap. With 25, a gap of 100 shrinks to 96, then 92.16. 1 snaps in one frame, values below
        /// 1 overshoot, and 0 divides by zero.
        /// </summary>
        public float mrTrackRate;                                 //Rate of convergence between current position and target position
        /// <summary>
        /// Set this, it's read-only
        /// </summary>
        public GraphicsDeviceManager mGraphics;

        /// <summary>
        /// Used to determine whether an object in world space should be drawn on the screen.
        /// </summary>
        public BoundingFrustum mViewFrustum;
        /// <summary>
        /// Near clipping plane
        /// </summary>
        public float mNearClip;
        /// <summary>
        /// Far clipping plane
        /// </summary>
        public float mFarClip;

        /// <summary>
        /// The world matrix is identity, so this is view times projection and the frustum built
        /// from it is in world space.
        /// </summary>
        public Matrix WVPMatrix;

        /// <summary>
        /// Constructor. Input the aspect ratio here. 
        /// </summary>
        /// <param name="lAspectRatio"></param>
        /// <param name="lContent"></param>
        /// <param name="lGraphicsDeviceManager"></param>
        public XNARenderProperties(float lAspectRatio, ContentManager lContent, GraphicsDeviceManager lGraphicsDeviceManager)
        {
            mAspectRatio = lAspectRatio;
            mContent = lContent;
            mGraphics = lGraphicsDeviceManager;
            mTargCameraPos.X = 0; mTargCameraPos.Y = 0; mTargCameraPos.Z = 0;
            mrTrackRate = 25;
            mFov = 45;
            // Position and target both start at the origin, so one of them must be set before the
            // look-at view has a direction.
            mCurrCameraPos = new Vector3(0, 0, 0);
            mCurrCameraTarget = new Vector3(0, 0, 0);
            // Near must stay above zero and below far. A larger far-to-near ratio gives less depth
            // precision.
            mNearClip = 1f;
            mFarClip = 40000;

            // Created once. Later updates reassign its Matrix instead of replacing it, so a
            // reference taken from here stays current.
            mViewFrustum = new BoundingFrustum(Matrix.Identity);
        }

        /* Set the target for interpolation function */
        public void SetCameraTarget(Vector3 lTarg)
        {
            mTargCameraTarget = lTarg;
        }

        /* Set the target for interpolation function */
        public void SetCameraPos(Vector3 lPos)
        {
            mTargCameraPos = lPos;
        }

        /// <summary>
        /// Set the position equal to the current position/target - freezes camera movement.
        /// </summary>
        public void FreezeCamera()
        {
            // With the targets equal to the current values, the next interpolation step is zero.
            mTargCameraPos = mCurrCameraPos;
            mTargCameraTarget = mCurrCameraTarget;
        }

        /// <summary>
        /// Call this if you want to store the current camera state.
        /// </summary>
        public void StoreCameraState()
        {
            mTargCameraPosStore = mTargCameraPos;
            mTargCameraTargetStore = mTargCameraTarget;
            mCurrCameraPosStore = mCurrCameraPos;
            mCurrCameraTargetStore = mCurrCameraTarget;
        }

        /// <summary>
        /// Restore the state.
        /// </summary>
        public void RestoreCameraState()
        {
            mTargCameraPos = mTargCameraPosStore;
            mTargCameraTarget = mTargCameraTargetStore;
            mCurrCameraPos = mCurrCameraPosStore;
            mCurrCameraTarget = mCurrCameraTargetStore;
            // Rebuilt at once, with no interpolation. mFov is not part of the snapshot and is not
            // clamped here.
            mProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(mFov), mAspectRatio, mNearClip, mFarClip);
            mView = Matrix.CreateLookAt(mCurrCameraPos, mCurrCameraTarget, mUpVector);
            WVPMatrix = Matrix.Identity * mView * mProjection;
            mViewFrustum.Matrix = WVPMatrix;
        }
        /* Update function for view and projection matrices */
        /* This function should be updated every frame */
        public void UpdateViewAndProjection()
        {
            //Checks
            if (mGraphics == null)
            {
                throw new Exception("Set mGraphics in your RenderProperties!");
            }
            if(mFov > 179)
            {
                mFov = 179;
            }
            //Move camera
            //Current position converges on target position by an amount that is positional to the distance to the target
            Vector3 incVec = (mCurrCameraPos - mTargCameraPos) / mrTrackRate;
            // The step is a fixed fraction of the gap, so it shrinks as the gap does and the
            // camera eases in toward the target.
            mCurrCameraPos -= incVec;

            incVec = (mCurrCameraTarget - mTargCameraTarget) / mrTrackRate;
            mCurrCameraTarget -= incVec;

            mCameraRight = Vector3.Cross(mCurrCameraTarget - mCurrCameraPos, mUpVector);

            
            //Update projection matrix
            if (mFov < 10)
            {
                mFov = 10;
            }
            mProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(mFov), mAspectRatio, mNearClip, mFarClip);
            mView = Matrix.CreateLookAt(mCurrCameraPos, mCurrCameraTarget, mUpVector);

            WVPMatrix = Matrix.Identity * mView * mProjection;
            mViewFrustum.Matrix = WVPMatrix;
        }

        /// <summary>
        /// Update the view, but do not interpolate.
        /// </summary>
        public void UpdateViewAndProjectionWithoutLerp()
        {
            // Snaps to the targets. Unlike UpdateViewAndProjection, this skips the mGraphics check
            // and the mFov clamp and leaves mCameraRight as it was.
            mCurrCameraPos = mTargCameraPos;
            mCurrCameraTarget = mTargCameraTarget;

            mProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(mFov), mAspectRatio, mNearClip, mFarClip);
            mView = Matrix.CreateLookAt(mCurrCameraPos, mCurrCameraTarget, mUpVector);

            WVPMatrix = Matrix.Identity * mView * mProjection;
            mViewFrustum.Matrix = WVPMatrix;
        }

        public void UpdateViewAndProjectionWithoutMovement()
        {
            // Uses only the current values. The targets are kept, so the next
            // UpdateViewAndProjection resumes the interpolation.
            mProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(mFov), mAspectRatio, mNearClip, mFarClip);
            mView = Matrix.CreateLookAt(mCurrCameraPos, mCurrCameraTarget, mUpVector);

            WVPMatrix = Matrix.Identity * mView * mProjection;
            mViewFrustum.Matrix = WVPMatrix;
        }

        ///<summary>
        /// Update the view, rotating by the given amount.
        /// </summary>
        public void UpdateViewAndProjectionWithRotation(Matrix lRotation)
        {
            // Applied after the view transform, so it turns the scene about the camera's eye. It
            // compounds over repeated calls, and the next call that rebuilds mView from the
            // positions discards it.
            mView = mView * lRotation;

            WVPMatrix = Matrix.Identity * mView * mProjection;
            mViewFrustum.Matrix = WVPMatrix;
        }


        /// <summary>
        /// Rotates a 2D vector by a given angle
        /// </summary>
        /// <param name="lIn">2D Vector</param>
        /// <param name="lrAngle">Angle (radians) to rotate by</param>
        /// <returns>Rotated Vector</returns>
        public Vector2 RotatePoint(Vector2 lIn, float lrAngle)
        {
            Vector2 outr = Vector2.Zero;
            // A positive angle turns counter-clockwise with Y up: (1, 0) by pi/2 gives about (0,
            // 1).
            outr.X = lIn.X * (float)Math.Cos(lrAngle) - lIn.Y * (float)Math.Sin(lrAngle);
            outr.Y = lIn.Y * (float)Math.Cos(lrAngle) + lIn.X * (float)Math.Sin(lrAngle);
            return outr;
        }

        /// <summary>
        /// Converts a vector to an angle
        /// </summary>
        /// <param name="lVector">the vector</param>
        /// <returns></returns>
        public float VectorToAngle(Vector2 lVector)
        {
            float angle = 0;
            // The angle is counter-clockwise from +X, not the 0-is-up form of AngleToVector, so
            // the two are not inverses: AngleToVector(0) is (0, 1), which gives pi/2 here.
            if (lVector.X != 0)
            {
                angle = (float)Math.Atan(lVector.Y / lVector.X);
                if (lVector.X < 0)
                {
                    // Atan covers only -pi/2 to pi/2; adding pi moves left-pointing vectors into
                    // pi/2 to 3pi/2. The result is not wrapped, so (1, -1) gives -pi/4, not 7pi/4.
                    angle += (float)Math.PI;
                }

            }
            else
            {
                if (lVector.Y > 0)
                {
                    angle = (float)(Math.PI / 2);
                }
                else
                {
                    // The zero vector also ends here and gives 3pi/2.
                    angle = (float)(3 * Math.PI / 2);
                }
            }
            return angle;
        }

        /// <summary>
        /// Converts an angle to a vector.
        /// Note that the angle must be specified in clockwise form - 0 is up, and PI/2 is left.
        /// </summary>
        /// <param name="lrAngle">The angle in radians.</param>
        /// <returns>A 2D vector pointng in the direction of the angle.</returns>
        public Vector2 AngleToVector(float lrAngle)
        {
            Vector2 outangle = new Vector2(0);
            outangle.X = -(float)Math.Sin(lrAngle);
            outangle.Y = (float)Math.Cos(lrAngle);
            return outangle;
        }

        /// <summary>
        /// Centres a model around the origin: moves its root bone by minus the centre of its meshes' merged bounding spheres.
        /// </summary>
        /// <param name="lModel">The model to centre.</param>
        public void CentreModel(Model lModel)
        {
            Matrix[] laTransforms = new Matrix[lModel.Bones.Count];
            // Absolute transforms put each mesh sphere in model space before the spheres are
            // merged.
            lModel.CopyAbsoluteBoneTransformsTo(laTransforms);
            BoundingSphere lSphere = new BoundingSphere();
            foreach (ModelMesh lMesh in lModel.Meshes)
            {
                BoundingSphere lMeshSphere = lMesh.BoundingSphere.Transform(laTransforms[lMesh.ParentBone.Index]);
                // The first mesh starts the merge, because merging in the default sphere (origin,
                // radius 0) could shift the centre. With no meshes the sphere stays at the origin
                // and the model does not move.
                lSphere = lMesh == lModel.Meshes[0] ? lMeshSphere : BoundingSphere.CreateMerged(lSphere, lMeshSphere);
            }
            // This is applied after the existing root transform. A second call finds the centre
            // near zero and barely moves the model. It changes the Model object itself, and
            // ContentManager returns that same object for every load of the asset.
            lModel.Root.Transform *= Matrix.CreateTranslation(-lSphere.Center);
        }


        /// <summary>
        /// Creates the inverse world view projection matrix.
        /// This is used in deferred shadows.
        /// </summary>
        public void CalcInverseProjection()
        {
            // Takes the current mView and mProjection, so call this after an update. No world
            // matrix goes in.
            Matrix vp = mView * mProjection;
            Matrix invvp = Matrix.Invert(vp);
            // Stored transposed, unlike the other matrices here.
            mInverseWorldViewProjection = Matrix.Transpose(invvp);
        }

    }
}
