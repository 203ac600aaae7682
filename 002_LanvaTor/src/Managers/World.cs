/*
 * Keeps the scene's surroundings in step with its day and weather fractions on each physics step.
 * It switches sun, moon, stars and light between day and night, and sets fog and rain. It
 * recentres the world on the camera, runs jobs that move the cloud and ocean tiles and reshape the
 * water mesh, and colours sky, clouds and water from a sky texture or from SceneManager. Awake
 * must run first: it fills the tile arrays, allocates the native vertex copy and sorts traffic
 * lights into the two heading groups that FixedUpdate recolours when the phase changes.
 */
using LanvaTor.Client.UI;
using LanvaTor.Utility;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;

namespace LanvaTor.Managers
{
    public class World : MonoBehaviour
    {
        public const float waterTransparency = 0.75f;

        [SerializeField] private Transform worldT, cloudsT, oceanT, skyT, mainLightT;
        [SerializeField] private GameObject sun, moon;
        [SerializeField] private Light mainLight;
        [SerializeField] private Texture2D skyTexture;
        [SerializeField] private float[] offsetsRYG;
        [SerializeField] private Color[] colorsRYG;
        [SerializeField] private Mesh waterTile;
        [SerializeField] private Material cloudsMaterial, waterMaterial;
        [SerializeField] private ParticleSystem starParticles;

        private bool dayTime = true;
        private Color lonColor, latColor;
        [System.NonSerialized] public HashSet<TrafficLight>[] intersections = new HashSet<TrafficLight>[2];

        [SerializeField] private AudioSource rainAudio;
        [SerializeField] private ParticleSystem rainParticles;

        private float range, span;
        private NativeArray<Vector3> vertexArray;
        private Transform[] cloudTileArray, oceanTileArray;

        private void OnDestroy()
        {
            Cleanup();
        }

        /// <summary>
        /// Checking IsCreated means a second call does not dispose the native array again. The
        /// colours FixedUpdate writes to the two referenced materials would otherwise stay on them,
        /// so fixed starting colours are written back.
        /// </summary>
        public void Cleanup()
        {
            if (vertexArray.IsCreated)
            {
                vertexArray.Dispose();
            }

            cloudsMaterial.SetColor("_EmissionColor", Color.white);
            waterMaterial.SetColor("_Color", new Color(0.5f, waterTransparency, 1f, waterTransparency));
        }

        public void Awake()
        {
            intersections[0] = new HashSet<TrafficLight>();
            intersections[1] = new HashSet<TrafficLight>();

            range = RenderSettings.fogEndDistance;
            span = range * 2f;

            vertexArray = new NativeArray<Vector3>(waterTile.vertices, Allocator.Persistent);
            cloudTileArray = new Transform[cloudsT.childCount];
            int i = 0;
            foreach (Transform t in cloudsT)
            {
                cloudTileArray[i] = t;
                i++;
            }

            oceanTileArray = new Transform[oceanT.childCount];
            i = 0;
            foreach (Transform t in oceanT)
            {
                oceanTileArray[i] = t;
                i++;
            }

            // Every Destructible under each group below the scene manager's transform is
            // initialised and given interpolated rigidbody motion. Those tagged as traffic lights
            // also become TrafficLight entries, whose flare must sit on the first child of mainT.
            foreach (Transform groupT in SceneManager.Instance.mTransform)
            {
                foreach (var destructible in groupT.GetComponentsInChildren<Required.Destructible>())
                {
                    destructible.Initialize(false);
                    destructible.rb.interpolation = RigidbodyInterpolation.Interpolate;
                    if (destructible.CompareTag(Required.ObjectTag.trafficLightTag))
                    {
                        // DeltaAngle folds the yaw into -180..180 and Abs folds that into 0..180,
                        // so headings near 0 or 180 go to group 0 and headings near 90 or 270 go
                        // to group 1. For example, yaw 170 stays 170 and lands in group 0, while
                        // yaw 270 becomes -90, then 90, and lands in group 1.
                        float checkAngle = Mathf.Abs(Mathf.DeltaAngle(0f, destructible.mainT.eulerAngles.y));
                        LensFlare flare = destructible.mainT.GetChild(0).GetComponent<LensFlare>();
                        TrafficLight light = new TrafficLight { mTransform = flare.transform, flare = flare };
                        if (checkAngle < 45f || checkAngle >= 135f)
                        {
                            intersections[0].Add(light);
                        }
                        else
                        {
                            intersections[1].Add(light);
                        }
                    }
                }
            }
        }

        private void OnEnable()
        {
            UpdateDayTime();
        }

        /// <summary>
        /// Day gives full light strength, the light turned 180 degrees about Y, and the sun shown;
        /// night gives half strength, identity rotation and the moon. The isPlaying checks keep
        /// Stop and Play from being repeated, and Play(false) leaves child systems alone.
        /// </summary>
        private void UpdateDayTime()
        {
            if (dayTime)
            {
                mainLight.intensity = 1f;
                mainLightT.localRotation = Quaternion.Euler(0f, 180f, 0f);
                if (starParticles.isPlaying)
                {
                    starParticles.Stop();
                }
                sun.SetActive(true);
                moon.SetActive(false);
            }
            else
            {
                mainLight.intensity = 0.5f;
                mainLightT.localRotation = Quaternion.identity;
                if (!starParticles.isPlaying)
                {
                    starParticles.Play(false);
                }
                sun.SetActive(false);
                moon.SetActive(true);
            }
        }

        private void FixedUpdate()
        {
            // Day is dayFraction from 0.25 up to, but not including, 0.75. dayTime flips only when
            // this test disagrees with it, so UpdateDayTime runs once per transition.
            if ((SceneManager.Instance.dayFraction >= 0.25f && SceneManager.Instance.dayFraction < waterTransparency) != dayTime)
            {
                dayTime = !dayTime;
                UpdateDayTime();
            }
            // Weather below 0.15 counts as clear and above 0.72 as full. For example, 0.435 maps
            // to 0.5, which puts fog start at 0.45 of the fog end distance; full weather puts fog
            // start at 0.
            float weatherFraction = Mathf.InverseLerp(0.15f, 0.72f, SceneManager.Instance.weatherFraction);
            RenderSettings.fogStartDistance = 0.9f * (1f - weatherFraction) * RenderSettings.fogEndDistance;
            // Rain starts only in the top fifth of the remapped weather: at 0.9 the amplitude is
            // 0.5, giving volume 0.1 and 50 particles per second.
            float amplitude = Mathf.InverseLerp(0.8f, 1f, weatherFraction);
            rainAudio.volume = Mathf.Lerp(0f, 0.2f, amplitude);
            var rainParticleEmission = rainParticles.emission;
            rainParticleEmission.rateOverTime = new ParticleSystem.MinMaxCurve(Mathf.Lerp(0f, 100, amplitude));

            // origin is the minimum-X, minimum-Z corner of a square centred on the camera, of side
            // span, which Awake sets to twice the fog end distance.
            worldT.position = MainCamera.Instance.worldCameraT.position;
            Vector3 origin = new Vector3(MainCamera.Instance.worldCameraT.position.x - range, 0f, MainCamera.Instance.worldCameraT.position.z - range);
            float cloudScale = 0.5f + weatherFraction * 3f;
            ExecuteTileJob(cloudTileArray, new Vector3(cloudScale, 1f, cloudScale), origin, span);
            ExecuteTileJob(oceanTileArray, Vector3.one, origin, span);

            skyT.localRotation = Quaternion.Euler(0f, SceneManager.Instance.dayFraction * 360f, 0f);

            Color skyColor;
            Color cloudColor;
            Color waterColor;
            if (SceneManager.Instance.defaultEnvironment)
            {
                // The bottom half of the sky texture holds sky colours and the top half cloud
                // colours, with X for time of day and Y for weather. The 0.9999 factor keeps row
                // below halfHeight at full weather: a height of 64 gives row 31, not 32, so the
                // cloud read stays in the top half.
                int halfHeight = skyTexture.height / 2;
                int column = (int)(SceneManager.Instance.dayFraction * skyTexture.width);
                int row = (int)(weatherFraction * halfHeight * 0.9999f);
                skyColor = skyTexture.GetPixel(column, row);
                cloudColor = skyTexture.GetPixel(column, row + halfHeight);
                waterColor = new Color(0f, 0.5f, waterTransparency, waterTransparency);
            }
            else
            {
                skyColor = SceneManager.Instance.skyColor;
                cloudColor = SceneManager.Instance.cloudColor;
                waterColor = SceneManager.Instance.waterColor;
            }
            mainLight.color = skyColor;
            MainCamera.Instance.worldCamera.backgroundColor = skyColor;
            RenderSettings.fogColor = skyColor;
            cloudsMaterial.SetColor("_EmissionColor", cloudColor);
            waterMaterial.SetColor("_Color", waterColor);
            // Ambient grey peaks at 1 when dayFraction is 0.5 and drops to 0.5 at 0 or 1.
            float r = 1f - Mathf.Abs(SceneManager.Instance.dayFraction - 0.5f);
            RenderSettings.ambientLight = new Color(r, r, r);

            ExecuteOceanJob();

            // phase indexes both colorsRYG and offsetsRYG, so both arrays need an entry for every
            // value GetIntersectionColor returns. Lights are touched only when the target colour
            // differs from the one last applied.
            int phase = SceneManager.Instance.GetIntersectionColor(false);
            Color targetColor = colorsRYG[phase];
            if (lonColor != targetColor)
            {
                lonColor = targetColor;
                foreach (var light in intersections[0])
                {
                    ChangeColor(light, targetColor, offsetsRYG[phase]);
                }
            }
            phase = SceneManager.Instance.GetIntersectionColor(true);
            targetColor = colorsRYG[phase];
            if (latColor != targetColor)
            {
                foreach (var light in intersections[1])
                {
                    latColor = targetColor;
                    ChangeColor(light, targetColor, offsetsRYG[phase]);
                }
            }
        }

        /// <summary>
        /// The whole vertex count is scheduled as one batch and completed at once. The edited copy
        /// is then written back to the water mesh, and its bounds and normals are rebuilt to match
        /// the new shape.
        /// </summary>
        private void ExecuteOceanJob()
        {
            if (vertexArray.IsCreated)
            {
                OceanJob oceanJob = new OceanJob
                {
                    vertices = vertexArray
                };

                JobHandle scheduleJobDependency = new JobHandle();
                int arrayLength = waterTile.vertices.Length;
                int innerLoopBatchCount = waterTile.vertices.Length;
                JobHandle jobHandle = oceanJob.Schedule(arrayLength, innerLoopBatchCount, scheduleJobDependency);
                jobHandle.Complete();

                waterTile.SetVertices(vertexArray.ToList());
                waterTile.RecalculateBounds();
                waterTile.RecalculateNormals();
            }
        }

        private void ExecuteTileJob(Transform[] transformArray, Vector3 scale, Vector3 origin, float span)
        {
            TileJob tileJob = new TileJob
            {
                scale = scale,
                origin = origin,
                span = span
            };

            JobHandle scheduleJobDependency = new JobHandle();
            TransformAccessArray transformAccessArray = new TransformAccessArray(transformArray);
            JobHandle jobHandle = tileJob.Schedule(transformAccessArray, scheduleJobDependency);
            // The job must finish before its transforms are released.
            jobHandle.Complete();
            transformAccessArray.Dispose();
        }

        /// <summary>
        /// Sets the flare colour and moves the flare to the phase's height: local X is reset to 0,
        /// Y becomes offset and Z is kept.
        /// </summary>
        private void ChangeColor(TrafficLight light, Color newColor, float offset)
        {
            light.flare.color = newColor;
            light.mTransform.localPosition = new Vector3(0f, offset, light.mTransform.localPosition.z);
        }
    }
}
