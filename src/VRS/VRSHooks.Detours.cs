/*
 * The three detours VRSHooks.Attach installs. Each does its work first, inside a try/catch that
 * goes to Warn, then calls the game's original through its hook's Trampoline, so the original
 * sees what the detour wrote. AddRenderPasses caches the feature, camera and XR pass wrappers by
 * pointer and projects the gaze for that camera and pass. GlobalsSetup gives the set-globals pass
 * those centres, and InitializeSetup gives the initialize pass's resource the shading-rate table
 * for the current strength and its radii, while foveated rendering is active; once it is off, the
 * game's own table is handed back.
 */
using Il2CppSLZ.Graphics2.VRS;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace EyeTracking.VRS
{
    internal static partial class VRSHooks
    {
        private static void AddRenderPasses(IntPtr self, IntPtr renderer, IntPtr renderingData, IntPtr methodInfo)
        {
            try
            {
                if (self != featurePtr)
                {
                    feature = new VRSRenderFeature(self);
                    featurePtr = self;
                }
                ReadCamera(renderingData, out IntPtr cameraValue, out IntPtr xrValue);
                if (cameraValue != cameraPtr)
                {
                    camera = cameraValue == IntPtr.Zero ? null : new Camera(cameraValue);
                    transform = camera?.transform;
                    cameraPtr = cameraValue;
                }
                if (xrValue != xrPtr)
                {
                    xr = xrValue == IntPtr.Zero ? null : new XRPass(xrValue);
                    xrViewCount = xr?.viewCount ?? 0;
                    xrPtr = xrValue;
                }

                // The centres belong to this camera and pass, and exist only while foveated
                // rendering is active; the passes set up for another camera do not get them.
                centersCamera = cameraPtr;
                centersXR = xrPtr;
                hasCenters = Manager.IsActive && transform != null && xr != null
                    && Manager.TryProject(transform, xr, xrViewCount, out centers);
            }
            catch (Exception ex)
            {
                Warn(ex);
            }
            addRenderPasses.Trampoline(self, renderer, renderingData, methodInfo);
        }

        private static unsafe void GlobalsSetup(IntPtr self, IntPtr commandBuffer, IntPtr renderingData, IntPtr methodInfo)
        {
            try
            {
                ReadCamera(renderingData, out IntPtr cameraValue, out IntPtr xrValue);
                if (hasCenters && cameraValue == centersCamera && xrValue == centersXR)
                    *(Vector4*)(self + eyeCoordsOffset) = centers;
            }
            catch (Exception ex)
            {
                Warn(ex);
            }
            globalsSetup.Trampoline(self, commandBuffer, renderingData, methodInfo);
        }

        private static unsafe void InitializeSetup(IntPtr self, IntPtr commandBuffer, IntPtr renderingData, IntPtr methodInfo)
        {
            try
            {
                IntPtr resource = *(IntPtr*)(self + resourceOffset);
                if (resource != IntPtr.Zero)
                {
                    bool changed;
                    if (Manager.IsActive)
                    {
                        changed = WriteFoveationTable(resource);
                        VRSRadii* radii = (VRSRadii*)(self + radiiPropsOffset);
                        *radii = Manager.ApplyRadii(*radii);
                    }
                    else
                    {
                        changed = RestoreGameTable(resource);
                    }
                    if (changed) *(bool*)(self + regenOffset) = true;
                }
            }
            catch (Exception ex)
            {
                Warn(ex);
            }
            initializeSetup.Trampoline(self, commandBuffer, renderingData, methodInfo);
        }

        private static unsafe void ReadCamera(IntPtr renderingData, out IntPtr cameraValue, out IntPtr xrValue)
        {
            cameraValue = *(IntPtr*)(renderingData + cameraOffset);
            xrValue = *(IntPtr*)(renderingData + xrOffset);
        }

        /// <summary>
        /// Writes the table for the current strength at the resource's maximum rate into its
        /// SRRTablePtr, unless that exact table is already there. Returns whether it wrote.
        /// </summary>
        private static unsafe bool WriteFoveationTable(IntPtr resource)
        {
            if (!States.TryGetValue(resource, out ResourceState state))
            {
                // Resources the game has replaced are never seen again; forgetting them all keeps the
                // set bounded, and a live resource is added back on its next frame.
                if (States.Count >= MaxTrackedResources) States.Clear();
                States[resource] = state = new ResourceState();
            }

            IntPtr tablePtr = *(IntPtr*)(resource + tablePtrOffset);
            int maxRate = *(int*)(resource + maxRateOffset);
            FoveationStrength strength = Manager.Strength;
            if (state.Modified && state.TablePtr == tablePtr && state.Strength == strength && state.MaxRate == maxRate)
                return false;

            WriteTable(tablePtr, maxRate, strength);
            state.Modified = true;
            state.TablePtr = tablePtr;
            state.Strength = strength;
            state.MaxRate = maxRate;
            return true;
        }

        /// <summary>
        /// Copies the game's own table (SRRTable) back into SRRTablePtr of a resource this mod
        /// wrote to. Returns whether it copied.
        /// </summary>
        private static unsafe bool RestoreGameTable(IntPtr resource)
        {
            if (!States.TryGetValue(resource, out ResourceState state) || !state.Modified)
                return false;

            IntPtr own = *(IntPtr*)(resource + tableOffset);
            IntPtr tablePtr = *(IntPtr*)(resource + tablePtrOffset);
            Buffer.MemoryCopy((void*)own, (void*)tablePtr, TableLength * sizeof(int), TableLength * sizeof(int));
            state.Modified = false;
            return true;
        }
    }
}
