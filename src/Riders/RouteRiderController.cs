/*
 * Places, animates and fades a 3D rider model along a video route, and keeps a name label and an
 * FTP label above it. Each LateUpdate reads the camera frame from the scene's
 * RouteTrainingController and turns the rider's route distance into a frame. UpdateRiderTransform
 * then places the model, and renderers are switched on or off by distance. SetupTransparency swaps
 * between opaque and alpha materials and fades them, and UpdateTitle builds the labels on first
 * use and places them. Animator parameters for speed, cadence, pause, finish and effort level come
 * from the rider's current samples. Start must have filled the renderer arrays before LateUpdate
 * uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MPCommon.Messages;
using UnityEngine;
using UnityEngine.RectTransformExtension;
using UnityEngine.UI;

namespace Assets.Scripts.Riders
{
    /// <summary>
    /// Needs an Animator on the same object, and child objects named body_lodN, shoes_lodN,
    /// helm_lodN, bike/lodN, glasses_lod12, glasses_lod0 and bike/lodN-skin.
    /// </summary>
    public class RouteRiderController : MonoBehaviour
    {
        /// <summary>
        /// While this is null, LateUpdate returns at once and IsPaused reads false.
        /// </summary>
        public IRouteRider Rider { get; set; }

        /// <summary>
        /// Distances here are in route units, because LateUpdate divides world distances by
        /// Route.scale. Past this distance the title scale is 0.
        /// </summary>
        public const float NameVisibleDistance = 500;
        /// <summary>
        /// The FTP mark is shown only when the rider is closer than this.
        /// </summary>
        public const float FtpVisibleDistance = 30;
        /// <summary>
        /// Past this distance the model's renderers are disabled. The model and the title fade over
        /// the last 10 units before it.
        /// </summary>
        public const float ModelRenderingDistance = 100;

        /// <summary>
        /// When true, FinalUserSexToUse returns Male, so the two-material body layout is used
        /// whatever Rider.Sex holds.
        /// </summary>
        public bool IsGhostRider;

        public GameObject namePrefab; // Prefab to create title; Will be null for ghost rider
        public GameObject ftpPrefab;  // Prefab to create FTP mark; Will be null for ghost rider
        /// <summary>
        /// Multiplies both the label scale and the label heights in UpdateTitle.
        /// </summary>
        [Range(1.0f, 3.0f)]
        public float titleScale;

        public LayerMask titleLayerMask;

        [HideInInspector]
        public bool showTitle = false;

        /// <summary>
        /// Title game object
        /// </summary>
        [HideInInspector]
        public GameObject nameGameObject;

        /// <summary>
        /// FTP game object
        /// </summary>
        [HideInInspector]
        public GameObject ftpGameObject;

        /// <summary>
        /// These widget references are set only when UpdateTitle instantiates ftpPrefab, and they
        /// are read only while the FTP canvas is shown.
        /// </summary>
        private Text ftpLabel;
        private Outline ftpLabelOutline;
        private Text ftpValue;
        private Outline ftpValueOutline;
        private Image ftpProgress;

        /// <summary>
        /// Set on the first finish frame; the finish slow-down is measured from it.
        /// </summary>
        DateTime finishedTime = DateTime.MinValue;

        private Animator riderAnimator;
        private Transform bikeTransform;
        private bool winTriggered = false;
        /// <summary>
        /// True while the alpha materials are assigned, so SetupTransparency swaps material sets
        /// only when this state changes.
        /// </summary>
        private bool alphaShaders = false;

        /// <summary>
        /// Spun in LateUpdate while the rider is not paused and not finished.
        /// </summary>
        public Transform wheel_front, wheel_rear;

        /// <summary>
        /// Each part has an opaque and an _Alpha material; SetupTransparency assigns one set or the
        /// other.
        /// </summary>
        [Header("Alpha materials")]
        public Material materialBody;
        public Material materialBody_Alpha;

        public Material materialFace;
        public Material materialFace_Alpha;
        public Material materialHair;
        public Material materialHair_Alpha;

        public Material materialShoes;
        public Material materialShoes_Alpha;

        public Material materialHelm;
        public Material materialHelm_Alpha;

        public Material materialGlasses;
        public Material materialGlasses_Alpha;

        public Material materialBike;
        public Material materialBike_Alpha;


        /// <summary>
        /// Filled in Start; SetupTransparency and LateUpdate index into them.
        /// </summary>
        private Renderer[] bodyRenderers;
        private Renderer[] hairRenderers;
        private Renderer[] shoesRenderers;
        private Renderer[] helmRenderers;
        private Renderer[] glassesRenderers;
        private Renderer[] bikeRenderers;

        /// <summary>
        /// Accumulates the wheel rotation; the modulo keeps it between -360 and 360.
        /// </summary>
        private float wheelAngle;

        Trainings.Controllers.RouteTrainingController trainingController;

        /// <summary>
        /// Male means the body renderers carry two materials (face in slot 0, body in slot 1).
        /// Female means one body material plus the hair renderers.
        /// </summary>
        private Sex FinalUserSexToUse
        {
            get
            {
                if (IsGhostRider)
                    return Sex.Male;
                return Rider.Sex;
            }
        }

        /// <summary>
        /// Any missing child other than hair makes Find return null, and the GetComponent call then
        /// throws. The animator starts at zero cadence and speed, difficulty 0 and hand mode 1.
        /// </summary>
        void Start()
        {
            this.trainingController = FindObjectOfType<Trainings.Controllers.RouteTrainingController>();
            this.bikeTransform = gameObject.transform.Find("bike");
            this.riderAnimator = GetComponent<Animator>();

            this.riderAnimator.SetFloat("cadence", 0.0f);
            this.riderAnimator.SetFloat("speed", 0.0f);
            this.riderAnimator.SetInteger("difficulity_mode", 0);
            this.riderAnimator.SetInteger("hand_mode", 1); // lower hand
            List<Material> allMaterials = new List<Material>();

            // Body, helm, shoes and hair have four LODs. The bike has four LODs plus three skin
            // renderers, giving seven, and the glasses have two.
            bodyRenderers = new Renderer[4];
            helmRenderers = new Renderer[4];
            shoesRenderers = new Renderer[4];
            glassesRenderers = new Renderer[2];
            bikeRenderers = new Renderer[7];
            hairRenderers = new Renderer[4];

            for (int i = 0; i < 4; i++)
            {
                bodyRenderers[i] = transform.Find("body_lod" + i).gameObject.GetComponent<Renderer>();
                shoesRenderers[i] = transform.Find("shoes_lod" + i).gameObject.GetComponent<Renderer>();
                helmRenderers[i] = transform.Find("helm_lod" + i).gameObject.GetComponent<Renderer>();
                bikeRenderers[i] = transform.Find("bike/lod" + i).gameObject.GetComponent<Renderer>();
                // Hair is optional per LOD; the LODs without it are dropped after this loop.
                Transform hairTransform = transform.Find("hair_lod" + i);
                if (hairTransform != null)
                    hairRenderers[i] = hairTransform.gameObject.GetComponent<Renderer>();
            }
            hairRenderers = hairRenderers.Where(r => r != null).ToArray();

            glassesRenderers[0] = transform.Find("glasses_lod12").gameObject.GetComponent<Renderer>();
            glassesRenderers[1] = transform.Find("glasses_lod0").gameObject.GetComponent<Renderer>();

            // Slots 0 to 3 were filled by the loop, so the skin renderers take slots 4 to 6.
            bikeRenderers[4] = transform.Find("bike/lod0-skin").gameObject.GetComponent<Renderer>();
            bikeRenderers[5] = transform.Find("bike/lod1-skin").gameObject.GetComponent<Renderer>();
            bikeRenderers[6] = transform.Find("bike/lod2-skin").gameObject.GetComponent<Renderer>();

        }

        /// <summary>
        /// With a second material, the renderer gets a two-slot array with matToSet in slot 0.
        /// Otherwise it gets a single material. The male body therefore has its face in slot 0 and
        /// its body in slot 1, matching the slot LateUpdate tints.
        /// </summary>
        void SetUpMaterials(Renderer[] renderers, Material matToSet, Material matToSet2 = null)
        {
            foreach (Renderer r in renderers)
            {
                if (matToSet2 != null)
                {
                    r.materials = new Material[] { matToSet, matToSet2 };
                }
                else
                {
                    r.material = matToSet;
                }
            }


        }

        /// <summary>
        /// Sets the alpha of each renderer's first material color and leaves RGB as it is. In
        /// Unity, reading Renderer.material makes a per-renderer copy, so the shared asset stays
        /// unchanged.
        /// </summary>
        void SetMaterialAlpha(Renderer[] renderers, float alpha)
        {
            for (int q = 0; q < renderers.Length; q++)
            {
                Color color = renderers[q].material.color;
                color.a = alpha;
                renderers[q].material.color = color;
            }
        }

        /// <summary>
        /// Computes two fades and takes the smaller. The first fades riders too far ahead of the
        /// camera's visible frame; the second fades riders near ModelRenderingDistance. The result
        /// is rate-limited, the material set is swapped when it crosses 1.0, and the opacity is
        /// written. The final alpha is also returned through the out parameter.
        /// </summary>
        void SetupTransparency(float riderFrame, float riderDistance, out float alpha)
        {
            float cameraFrame = trainingController.CameraFrame;
            float cameraVis = trainingController.Route.GetVisibilityForFrame(cameraFrame);
            float diffFrame = riderFrame - cameraFrame;
            alpha = 1.0f;

            // Fades over the 20 frames past the camera's visibility frame. Example: with cameraVis
            // 100 and diffFrame 110, alpha is Lerp(1, 0, 0.5) = 0.5. From 120 frames past it,
            // alpha is 0.
            if (diffFrame > cameraVis && diffFrame < cameraVis + 20)
            {
                alpha = Mathf.Lerp(1, 0, (diffFrame - cameraVis) / (20.0f));
            }
            else if (diffFrame > cameraVis + 20)
            {
                alpha = 0;
            }

            float alpha2 = 1.0f;
            // Example: at riderDistance 95, alpha2 = (100 - 95) / 10 = 0.5; past 100 the Lerp is
            // clamped to 0, though the model is usually disabled by then.
            if (ModelRenderingDistance - riderDistance < 10)
            {
                alpha2 = Mathf.Lerp(0, 1, (ModelRenderingDistance - riderDistance) / 10.0f);
            }

            alpha = Mathf.Min(alpha, alpha2);

            // Only for riders more than 60 frames ahead, alpha moves toward its target by at most
            // Time.deltaTime per frame. A full fade then takes at least one second. Example: last
            // 1, target 0, deltaTime 0.02 gives 0.98.
            if (diffFrame > 60 && Math.Abs(lastRiderAlpha - alpha) > Time.deltaTime)
            {
                if (alpha > lastRiderAlpha)
                {
                    alpha = lastRiderAlpha + Time.deltaTime;
                }
                else
                {
                    alpha = lastRiderAlpha - Time.deltaTime;
                }
            }

            lastRiderAlpha = alpha;

            // Materials are swapped only when the need for alpha (alpha below 1) differs from what
            // is assigned now. Fully opaque riders get their opaque materials back.
            if (alphaShaders != (alpha < 1.0f))
            {
                if (!alphaShaders)
                {

                    if (FinalUserSexToUse == Sex.Male)
                        SetUpMaterials(this.bodyRenderers, this.materialFace_Alpha, this.materialBody_Alpha);
                    else
                    {
                        SetUpMaterials(this.bodyRenderers, this.materialBody_Alpha);
                        SetUpMaterials(this.hairRenderers, this.materialHair_Alpha);
                    }

                    SetUpMaterials(this.helmRenderers, this.materialHelm_Alpha);
                    SetUpMaterials(this.shoesRenderers, this.materialShoes_Alpha);
                    SetUpMaterials(this.bikeRenderers, this.materialBike_Alpha);
                    SetUpMaterials(this.glassesRenderers, this.materialGlasses_Alpha);
                }
                else
                {
                    if (FinalUserSexToUse == Sex.Male)
                        SetUpMaterials(this.bodyRenderers, this.materialFace, this.materialBody);
                    else
                    {
                        SetUpMaterials(this.bodyRenderers, this.materialBody);
                        SetUpMaterials(this.hairRenderers, this.materialHair);
                    }

                    SetUpMaterials(this.helmRenderers, this.materialHelm);
                    SetUpMaterials(this.shoesRenderers, this.materialShoes);
                    SetUpMaterials(this.bikeRenderers, this.materialBike);
                    SetUpMaterials(this.glassesRenderers, this.materialGlasses);
                }
            }

            // Opacity is written only while alpha materials are in use. The male body sets
            // _Opacity on slot 1 and the color alpha on slot 0. The female body sets _Opacity on
            // its single material and the alpha on the hair.
            if (alpha < 1.0f)
            {
                if (FinalUserSexToUse == Sex.Male)
                {
                    foreach (Renderer r in this.bodyRenderers)
                    {
                        r.materials[1].SetFloat("_Opacity", alpha);
                        Color cc = r.materials[0].color;
                        cc.a = alpha;
                        r.materials[0].color = cc;
                    }
                }
                else
                {
                    foreach (Renderer r in this.bodyRenderers)
                        r.material.SetFloat("_Opacity", alpha);

                    SetMaterialAlpha(this.hairRenderers, alpha);
                }

                SetMaterialAlpha(this.shoesRenderers, alpha);
                SetMaterialAlpha(this.bikeRenderers, alpha);
                SetMaterialAlpha(this.helmRenderers, alpha);
                SetMaterialAlpha(this.glassesRenderers, alpha);
            }

            alphaShaders = alpha < 1.0f;
        }

        /// <summary>
        /// Removes the label objects that UpdateTitle instantiated.
        /// </summary>
        void OnDestroy()
        {
            Destroy(nameGameObject);
            Destroy(ftpGameObject);
        }

        /// <summary>
        /// Runs before Start on the first enable, so riderAnimator may still be null then and the
        /// Play calls are skipped.
        /// </summary>
        void OnEnable()
        {
            // The -1 values force the next throttled check to resend difficulty and hand mode.
            last_anim_mode = -1;
            last_anim_diff = -1;
            // Set to the opposite of the current pause state, so LateUpdate reacts once: a resume
            // trigger if running, or a new random pause gap if paused.
            last_training_paused = !IsPaused;
            if (this.riderAnimator != null && !IsPaused)
            {
                this.riderAnimator.Play("Baked_pedaling_easy_1", -1, 0f);
            }
            if (this.riderAnimator != null && IsPaused)
            {
                this.riderAnimator.Play("Baked_pedaling_stop_pose", -1, 0f);
            }
        }

        int last_anim_diff;
        /// <summary>
        /// float.MinValue is the marker for no pending pause gesture.
        /// </summary>
        float randomGap = float.MinValue;
        int last_anim_mode = 1;
        /// <summary>
        /// Effort level changes are allowed at most once every 2 seconds after this time.
        /// </summary>
        DateTime last_anim_change = DateTime.MinValue;
        bool last_training_paused = false;
        bool last_ride_stopped = false;

        /// <summary>
        /// Order per frame: tint, place the model, toggle renderers by distance, fade, update the
        /// labels, then drive the animator. The finish branch places the model a second time.
        /// </summary>
        void LateUpdate()
        {
            if (this.Rider == null || this.Rider.Route == null)
                return;
            // Update rider color
            foreach (Renderer r in this.bodyRenderers)
                r.materials[this.FinalUserSexToUse == Sex.Male ? 1 : 0].SetColor("_ColorTint", this.Rider.Color);


            var cameraFrame = this.trainingController.CameraFrame;
            var distanceForCameraFrame = this.Rider.Route.GetDistanceForFrame(cameraFrame);

            var frame = this.Rider.Route.GetFrameForDistance(this.Rider.RouteDistance);
            // A point 5 distance units ahead gives the heading used to rotate the model.
            var rotationFrame = this.Rider.Route.GetFrameForDistance(this.Rider.RouteDistance + 5);

            this.UpdateRiderTransform(frame, rotationFrame);

            // Dividing by Route.scale turns world units into route units, so the result can be
            // compared with the distance constants.
            float rider_distance = (Camera.main.transform.position - this.transform.position).magnitude / this.Rider.Route.scale;

            // Distance from the camera to the camera position at the edge of the visible frames.
            // UpdateTitle uses it to stretch how far the title stays visible.
            float rider_distance_to_visibility = (Camera.main.transform.position - this.Rider.Route.GetCameraPosition(cameraFrame + this.Rider.Route.GetVisibilityForFrame(cameraFrame))).magnitude / this.Rider.Route.scale;

            // Hidden when more than 20 units behind the camera's route distance or beyond
            // ModelRenderingDistance. The LODGroup and every child Renderer are switched only when
            // this state flips.
            if (this.renderersDisabled != (this.Rider.RouteDistance < distanceForCameraFrame - 20 || rider_distance > RouteRiderController.ModelRenderingDistance))
            {
                this.renderersDisabled = !this.renderersDisabled;
                this.GetComponent<LODGroup>().enabled = !this.renderersDisabled;

                var renderers = this.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in renderers)
                {
                    r.enabled = !this.renderersDisabled;
                }
            }

            // Hidden riders skip SetupTransparency, so lastRiderAlpha keeps its old value until
            // they show again.
            float alpha = 0;

            if (!this.renderersDisabled)
            {
                this.SetupTransparency(frame, rider_distance, out alpha);
            }

            this.UpdateTitle(rider_distance, rider_distance_to_visibility);

            bool valid;
            // Missing cadence falls back to 60, and missing power falls back to 0.
            float cadence = (float)Rider.GetCurrentValue(Assets.Scripts.Trainings.Samples.SampleType.Cadence, out valid);
            if (!valid)
                cadence = 60.0f;

            float power = (float)Rider.GetCurrentValue(Assets.Scripts.Trainings.Samples.SampleType.Power, out valid);
            if (!valid)
                power = 0;

            // Example: power 250 with FTP 200 gives 125. An FTP of 0 leaves the value at 0.
            float powerPercentOfFtp = 0;
            if (Rider.FTP != 0)
                powerPercentOfFtp = power / Rider.FTP * 100;



            if (Rider.IsAtFinish)
            {

                if (!this.winTriggered)
                {

                    // The win trigger fires only if exactly one entry in RealRiders is at the
                    // finish when this rider first arrives.
                    if (trainingController.RealRiders.Count(x => x.Value.IsAtFinish) == 1)
                    {
                        riderAnimator.SetTrigger("win");
                    }

                    finishedTime = DateTime.UtcNow;
                }

                // t rises from 0 to 1 over 3 seconds, and speed and cadence scale down by (1 - t),
                // never below 1 - t. Example: at 1.5 s, t is 0.5, so speed 8 gives 4.
                double seconds = DateTime.UtcNow.Subtract(finishedTime).TotalSeconds;
                float t = (float)(seconds) / 3.0f;
                t = Mathf.Clamp01(t);

                this.riderAnimator.SetFloat("speed", Math.Max(1.0f * (1.0f - t), Rider.Speed * (1.0f - t)));
                this.riderAnimator.SetFloat("cadence", Math.Max(1.0f * (1.0f - t), cadence * (1.0f - t)));


                // The model keeps moving forward by VideoFps frames per second since finishing,
                // facing 10 frames ahead.
                frame = frame + (float)seconds * trainingController.Route.VideoFps;
                rotationFrame = frame + 10f;

                UpdateRiderTransform(frame, rotationFrame);

                this.winTriggered = true;
            }
            else
            {
                if (this.winTriggered)
                {
                    this.winTriggered = false;
                }

                // On entering pause, a random gap of 0 to 2 seconds is drawn. When it runs out,
                // training_pause fires once with a random speed factor and the marker is restored.
                if (this.IsPaused)
                {
                    this.riderAnimator.SetFloat("speed", 0.0f);
                    this.riderAnimator.SetFloat("cadence", 0.0f);
                    if (!last_training_paused)
                        this.randomGap = UnityEngine.Random.Range(0.0f, 2.0f);
                    this.randomGap -= Time.deltaTime;

                    if (this.randomGap <= 0 && this.randomGap != float.MinValue)
                    {

                        this.riderAnimator.SetFloat("randomizer", UnityEngine.Random.Range(0.6f, 1.4f));
                        this.riderAnimator.SetTrigger("training_pause");
                        this.randomGap = float.MinValue;
                    }

                    this.riderAnimator.ResetTrigger("ride_stop");
                    this.riderAnimator.ResetTrigger("training_resume");
                }
                else
                {
                    // Speed / 3 turns per second, at 360 degrees per turn. Example: speed 6 gives
                    // -720 degrees per second.
                    this.wheelAngle -= Time.deltaTime * this.Rider.Speed / 3.0f * 360.0f;
                    this.wheelAngle %= 360;
                    var wheelRotation = Quaternion.Euler(this.wheelAngle, 0.0f, 90.0f);
                    this.wheel_front.localRotation = wheelRotation;
                    this.wheel_rear.localRotation = wheelRotation;

                    this.riderAnimator.SetFloat("speed", Rider.Speed);
                    // While riding, the animator never gets a cadence below 50.
                    this.riderAnimator.SetFloat("cadence", Math.Max(50.0f, cadence));

                    if (last_training_paused)
                        this.riderAnimator.SetTrigger("training_resume");

                    // ride_stop fires once when speed reaches exactly 0. Pedaling is replayed only
                    // when the previous frame was stopped and speed is now above 2.
                    if (!last_ride_stopped && Rider.Speed == 0)
                        this.riderAnimator.SetTrigger("ride_stop");

                    if (last_ride_stopped && Rider.Speed > 2)
                    {
                        this.riderAnimator.Update(1);
                        this.riderAnimator.Play("Baked_pedaling_easy_1", -1, 0f);
                    }

                    last_ride_stopped = Rider.Speed == 0;

                    if ((DateTime.UtcNow.Subtract(last_anim_change).TotalSeconds) > 2)
                    {

                        int handMode = 1;
                        int difficultyLevel = 0;



                        // Uphill (slope above 5) the difficulty level rises at lower relative
                        // power than on flat ground: 100% versus 120% or 150%.
                        if (this.Rider.Route.GetSlope(Rider.RouteDistance) > 5.0f)
                        {
                            if (powerPercentOfFtp > 100 && cadence < 80)
                                difficultyLevel = 2;
                            else if (powerPercentOfFtp > 120)
                                difficultyLevel = 2;
                            else if (powerPercentOfFtp > 100)
                                difficultyLevel = 1;

                        }
                        else
                        {

                            if (powerPercentOfFtp > 120 && cadence < 80)
                                difficultyLevel = 2;
                            else if (powerPercentOfFtp > 150)
                                difficultyLevel = 2;
                            else if (powerPercentOfFtp > 100)
                                difficultyLevel = 1;
                        }

                        // During a lane change, difficulty level 2 is forced.
                        if (LaneChangeVector > 0.1f)
                        {
                            difficultyLevel = 2;
                        }

                        // Parameters and the padalling_changed trigger are sent only on a change,
                        // and only then does the 2-second throttle restart.
                        if (handMode != last_anim_mode || difficultyLevel != last_anim_diff)
                        {
                            last_anim_diff = difficultyLevel;
                            last_anim_mode = handMode;
                            this.riderAnimator.SetInteger("difficulity_mode", difficultyLevel);
                            this.riderAnimator.SetInteger("hand_mode", handMode);
                            this.riderAnimator.SetTrigger("padalling_changed");
                            last_anim_change = DateTime.UtcNow;
                        }
                    }
                    this.riderAnimator.ResetTrigger("training_pause");
                }

                // Not updated while finished, so the pause state is compared against the last
                // frame before the finish.
                last_training_paused = IsPaused;
            }

        }

        /// <summary>
        /// The lateral offset is (Lane + LaneCamera - 0.5) × LaneWidth × scale to the left. It is
        /// lowered by 0.99 × routeYOffset and rotated by the camera rotation at that frame.
        /// Example: Lane 1, LaneCamera 0, width 2, scale 1 gives 1 unit left. LaneChangeVector
        /// tilts the model by twice its value in degrees.
        /// </summary>
        private void UpdateRiderTransform(float framePosition, float frameRotation)
        {
            Vector3 offset = this.Rider.Route.GetCameraRotation(framePosition) * (Vector3.left * this.Rider.Route.scale * LaneWidth * (Lane + LaneCamera - 0.5f) - Vector3.up * this.Rider.Route.routeYOffset * 0.99f);

            this.Rider.Route.SetCameraTransformForRider(framePosition, frameRotation, transform, offset, Quaternion.Euler(LaneChangeVector * 2, -95, 0));

            transform.localScale = Vector3.one * this.Rider.Route.scale;
        }


        /// <summary>
        /// Creates the name and FTP objects on first call, then each frame sets their scale from
        /// distance, fades them, and places them above the rider facing the camera.
        /// </summary>
        private void UpdateTitle(float distance, float visibilityFrameDist)
        {
            if (nameGameObject == null && namePrefab != null)
            {
                nameGameObject = Instantiate(namePrefab, this.transform);
                nameGameObject.transform.Find("Text").GetComponent<Text>().text = Rider.Name;

                var backgroundTransform = nameGameObject.transform.Find("BackgroundImage");
                backgroundTransform.GetComponent<Image>().color = Rider.Color;

                var avatarImageTransform = backgroundTransform.Find("AvatarImage");
                var avatarImage = avatarImageTransform.GetComponent<Image>();

                // When the download fails, the callback gets no texture and hides the avatar
                // image; the colored background stays.
                StartCoroutine(Network.DownloadManager.LoadAvatarCoroutine(Rider.AvatarURL, (texture, error) =>
                {
                    if (texture)
                    {
                        avatarImageTransform.gameObject.SetActive(true);
                        avatarImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
                    }
                    else
                    {
                        avatarImageTransform.gameObject.SetActive(false);
                    }
                }, (int)Network.DownloadManager.AvatarSize.Small));
            }

            if (ftpGameObject == null && ftpPrefab != null)
            {
                ftpGameObject = Instantiate(ftpPrefab, this.transform);
                var ftpLabelTransform = ftpGameObject.transform.Find("FtpLabel");
                ftpLabel = ftpLabelTransform.GetComponent<Text>();
                ftpLabelOutline = ftpLabelTransform.GetComponent<Outline>();

                var ftpValueTransform = ftpGameObject.transform.Find("FtpValue");
                ftpValue = ftpValueTransform.GetComponent<Text>();
                ftpValueOutline = ftpValueTransform.GetComponent<Outline>();

                ftpProgress = ftpGameObject.transform.Find("FtpProgressBackground").Find("FtpProgress").GetComponent<Image>();
            }

            float baseScale = 0.00375f * this.Rider.Route.scale * titleScale;

            // The title stays visible out to at least ModelRenderingDistance, or further when the
            // visible route stretches further.
            var visibilityDistance = Math.Max(ModelRenderingDistance, visibilityFrameDist);
            float visibility;

            // model and tiny text
            if (distance < 10)
            {
                visibility = 0.1f * distance;
            }
            else if (distance < RouteRiderController.ModelRenderingDistance)
            {
                visibility = 0.1f * distance * Maths.VTMath.Lerp(10, 1, RouteRiderController.ModelRenderingDistance, 0.5f, distance);
            }
            else if (distance < RouteRiderController.NameVisibleDistance)
            {
                visibility = 0.1f * distance * Maths.VTMath.Lerp(RouteRiderController.ModelRenderingDistance, 0.5f, RouteRiderController.NameVisibleDistance, 0.1f, distance);
            }
            else
            {
                visibility = 0;
            }

            float visibilityAlpha = 1;
            // Fades over the last 10 units. Example: visibilityDistance 100 and distance 95 give
            // 0.5.
            if (distance > visibilityDistance - 10 && distance < visibilityDistance)
            {
                visibilityAlpha = Mathf.Lerp(0, 1, (visibilityDistance - distance) / 10.0f);
            }
            else if (visibilityAlpha < 1)
            {
                // not showing helper
                visibilityAlpha = 0;
            }
            else if (distance > visibilityDistance)
            {
                visibilityAlpha = 0;
            }

            // Like the rider alpha, the title alpha changes by at most Time.deltaTime per frame,
            // but only beyond 40 units.
            if (Math.Abs(visibilityAlpha - lastTitleAlpha) > Time.deltaTime && distance > 40)
            {
                if (visibilityAlpha > lastTitleAlpha)
                {
                    visibilityAlpha = lastTitleAlpha + Time.deltaTime;
                }
                else
                {
                    visibilityAlpha = lastTitleAlpha - Time.deltaTime;
                }
            }

            var scale = new Vector3(baseScale * visibility, baseScale * visibility, 1);

            Quaternion rotation = Camera.main.transform.rotation;

            ///
            /// FTP 
            /// 
            var power = (float)Rider.GetCurrentValue(Assets.Scripts.Trainings.Samples.SampleType.Power, out bool powerValid);
            // Needs valid power, a positive FTP, a distance under 30 and a fully opaque title.
            var showFtp = powerValid &&
                Rider.FTP > 0 && distance < RouteRiderController.FtpVisibleDistance && visibilityAlpha >= 1;

            float riderHeight = 1.9f * this.Rider.Route.scale;
            float titleBaseHeight = riderHeight * 0.18f * titleScale * visibility;   // title max height = 0.18f * 1.15f
            float ftpBaseHeight = titleBaseHeight * 0.44117647f;              // ftp max height = 0.08f * 1.15f  => we have canvas created with width=512 and 
                                                                              //                                   we want width of ftp = 64 and ftp_height/title_height = 22.222 / 50.448

            float lod0Distance = RouteRiderController.ModelRenderingDistance;
            float lodScale = 1f;
            // lodScale tracks the model fade. Example: distance 95 gives 0.5.
            if (distance > lod0Distance - 10 && distance < lod0Distance)
            {
                lodScale = Mathf.Lerp(0, 1, (lod0Distance - distance) / 10.0f);
            }
            else if (distance > lod0Distance)
            {
                lodScale = 0;
            }

            // Near, the label sits above the rider's head; far, with the model hidden, it drops to
            // half its own height above the origin. A shown FTP mark pushes the title up by its
            // height.
            float height = Mathf.Lerp(0.5f * titleBaseHeight, riderHeight + 0.5f * titleBaseHeight, lodScale);
            if (showFtp) height += ftpBaseHeight;

            float ftpHeight = Mathf.Lerp(0.3f * ftpBaseHeight, riderHeight + 0.3f * ftpBaseHeight, lodScale);


            if (nameGameObject != null)
            {
                var canvas = nameGameObject.GetComponent<Canvas>();
                canvas.enabled = this.showTitle;

                if (this.showTitle)
                {
                    var rectTransform = nameGameObject.GetComponent<RectTransform>();
                    var distanceToFillFromLeft = 18.0f; // distance in .png from left to fill from .png(42x256)
                    var fillEdgePivotX = distanceToFillFromLeft / rectTransform.GetWidth();
                    // The pivot moves from the center toward the fill edge as the model fades.
                    rectTransform.pivot = new Vector2(Mathf.Lerp(fillEdgePivotX, 0.5f, lodScale), 0.5f);
                    // Colors are rewritten only when alpha changed. The root graphic becomes black
                    // at half alpha, and the child graphics keep their RGB. lastTitleAlpha is
                    // updated only while the title is shown.
                    if (lastTitleAlpha != visibilityAlpha)
                    {
                        Graphic[] graphics = nameGameObject.GetComponentsInChildren<Graphic>();
                        foreach (Graphic g in graphics)
                        {
                            if (g.gameObject == nameGameObject)
                                g.color = new Color(0, 0, 0, 0.5f * visibilityAlpha);
                            else
                            {
                                Color newColor = g.color; newColor.a = visibilityAlpha;
                                g.color = newColor;
                            }
                        }

                        lastTitleAlpha = visibilityAlpha;
                    }
                }


                nameGameObject.transform.localScale = scale;
                nameGameObject.transform.position = this.transform.position + (rotation * Vector3.up * height);
                nameGameObject.transform.rotation = rotation;

            }

            if (ftpGameObject != null)
            {
                var canvas = ftpGameObject.GetComponent<Canvas>();

                canvas.enabled = this.showTitle && showFtp;



                ftpGameObject.transform.localScale = scale;
                ftpGameObject.transform.position = this.transform.position + (rotation * Vector3.up * ftpHeight);
                ftpGameObject.transform.rotation = rotation;

                if (this.showTitle && showFtp)
                {
                    // Maps 50% to 150% of FTP onto 0 to 1. Example: FTP 200 and power 250 give
                    // 0.75. The label colors are sampled from the progress sprite at that point.
                    var ratio = Mathf.InverseLerp(0.5f * Rider.FTP, 1.5f * Rider.FTP, power);
                    ratio = Mathf.Clamp(ratio, 0, 1);
                    var ftpPercent = 100 * (power / Rider.FTP);



                    var color = ftpProgress.sprite.texture.GetPixelBilinear(ratio, 0.5f);
                    ftpLabel.color = color;
                    ftpProgress.fillAmount = ratio;
                    this.ftpValue.color = color;
                    this.ftpValue.text = Mathf.Round(ftpPercent).ToString();

                    // The outline is black below 0.8 and white otherwise. It is reassigned only
                    // when the red channel differs.
                    int outlineColor = ratio < 0.8 ? 0 : 1;
                    if (ftpValueOutline.effectColor.r != outlineColor)
                    {
                        Color outline = new Color(outlineColor, outlineColor, outlineColor);
                        ftpValueOutline.effectColor = outline;
                        ftpLabelOutline.effectColor = outline;
                    }
                }
            }
        }

        /// <summary>
        /// Network riders count as paused unless their status is Running. Other riders follow
        /// Training.IsRunning, and a null rider is not paused.
        /// </summary>
        protected bool IsPaused
        {
            get { return this.Rider == null ? false : (this.Rider is RouteNetRider ? (((RouteNetRider)this.Rider).Status != RiderStatus.Running) : !this.Rider.Training.IsRunning); }
        }

        bool renderersDisabled = false;

        /// <summary>
        /// Lane, LaneWidth and LaneCamera set the sideways offset in UpdateRiderTransform.
        /// LaneChangeVector tilts the model and, above 0.1, forces difficulty 2.
        /// </summary>
        public float Lane { get; set; }
        public float LaneChangeVector { get; set; }
        public float LaneWidth { get; set; }
        public float LaneCamera { get; set; }

        float lastTitleAlpha;
        /// <summary>
        /// Starts at 1 so the first fade steps from fully opaque.
        /// </summary>
        float lastRiderAlpha = 1.0f;

        /// <summary>
        /// Returns 0 when the riders are more than 30 apart, and 1 within 1 unit. In between it is
        /// 1 - min((d - 1) / (1.5 × speed difference clamped to 2..20), 1). Example: d 4 with
        /// speeds 10 and 6 gives 1 - 3/6 = 0.5.
        /// </summary>
        public float GetCollisionParameter(RouteRiderController other)
        {
            float distance = Mathf.Abs(this.Rider.RouteDistance - other.Rider.RouteDistance);

            if (distance > 30)
                return 0;
            distance = Mathf.Max(distance - 1.0f, 0);

            float speed_dif = Mathf.Abs(this.Rider.Speed - other.Rider.Speed);
            speed_dif = Mathf.Clamp(speed_dif, 2, 20);
            return 1.0f - Mathf.Min(distance / (1.5f * speed_dif), 1);
        }
    }
}
