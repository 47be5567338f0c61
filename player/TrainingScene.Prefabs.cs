// The start's training scene: its prefabs.
using Assets.Scripts.Riders;
using Assets.Scripts.Routes;
using Assets.Scripts.UI.AltitudeCharts;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The prefabs of the training scene: template trees taken out of the scene, built after that so that
    /// nothing in them wakes.
    /// </summary>
    public partial class TrainingScene
    {
        /// <summary>Layer of the riders' name tags, which the title ray casts look for.</summary>
        private const int TitleLayer = 5;

        /// <summary>
        /// Creates a template's root at the scene root and marks it with EngineHost.MakePrefab
        /// before anything is added. Callers attach components only after this returns. With ui
        /// false the root is a plain 3D object with no RectTransform.
        /// </summary>
        private static GameObject Prefab(string name, bool ui = true)
        {
            GameObject go = Node(null, name, ui);
            EngineHost.MakePrefab(go);
            return go;
        }

        private GameObject AltitudeChartPrefab()
        {
            // The gradient is set before Fill because Fill only fills empty fields, so it keeps
            // this strip instead of making a blank 16x16 texture. Fill runs with prefab true, so
            // fields of shared types stay empty.
            GameObject chart = Prefab("AltitudeChart");
            AltitudeChart altitude = Add<AltitudeChart>(chart.transform);
            altitude.chartColorGradient = SlopeGradient();
            builder.Fill(altitude, true);
            // The dragger shares the chart's object, but it is not passed to Fill.
            Add<RiderPositionDragger>(chart.transform);
            // riderPrefab and splitPrefab end in "Prefab", and Fill leaves such GameObject fields
            // alone, so they are set here after Fill.
            altitude.riderPrefab = RiderPinPrefab();
            altitude.splitPrefab = Prefab("Split");
            Add<Image>(altitude.splitPrefab.transform);
            return chart;
        }

        private GameObject DetailAltitudeChartPrefab()
        {
            GameObject chart = Prefab("DetailAltitudeChart");
            // Built like the altitude chart, but with no dragger and no split template.
            DetailAltitudeChart detail = Add<DetailAltitudeChart>(chart.transform);
            detail.chartColorGradient = SlopeGradient();
            builder.Fill(detail, true);
            detail.riderPrefab = RiderPinPrefab();
            return chart;
        }

        /// <summary>
        /// The charts' slope colours: green downhill, yellow on the flat, red uphill.
        /// </summary>
        private static Texture2D SlopeGradient() => Strip(new Color(0, 1, 0), new Color(1, 1, 0), new Color(1, 0, 0));

        /// <summary>
        /// A texture one pixel high with these colours from left to right.
        /// </summary>
        private static Texture2D Strip(params Color[] colors)
        {
            // The width is the colour count, so three colours make a 3x1 texture. It has no
            // mipmaps and is not linear.
            Texture2D strip = new Texture2D(colors.Length, 1, TextureFormat.RGBA32, false, false);
            for (int i = 0; i < colors.Length; i++)
            {
                strip.SetPixel(i, 0, colors[i]);
            }
            // Apply uploads the SetPixel changes. Without it, the texture keeps its initial
            // pixels.
            strip.Apply();
            return strip;
        }

        private static GameObject RiderPinPrefab()
        {
            // Each call makes a separate pin template, so the two charts do not share one.
            GameObject pin = Prefab("RiderPin");
            Add<Image>(pin.transform);
            Add<RiderPinScript>(pin.transform);
            return pin;
        }

        private GameObject RoadSignControllerPrefab()
        {
            // Two non-UI templates are made: the controller and the sign. Only the controller is
            // returned; the sign reaches it through roadSignPrefab.
            GameObject controller = Prefab("RoadSignController", false);
            GameObject sign = Prefab("RoadSign", false);
            Add<Animator>(sign.transform);
            // The text sits two levels down, at RoadSign/Sign/Text.
            Add<TextMesh>(Node(Node(sign.transform, "Sign", false).transform, "Text", false).transform);
            Add<RoadSignController>(controller.transform).roadSignPrefab = sign;
            return controller;
        }

        /// <summary>
        /// The 3D riders of AR routes (male, female and ghost), with their name tag and FTP bar.
        /// </summary>
        private void BuildRiderPrefabs()
        {
            GameObject nameTag = Prefab("RiderName");
            // The title ray casts pick the tag by this layer, and the Collider gives them a shape
            // to hit.
            nameTag.layer = TitleLayer;
            Add<Canvas>(nameTag.transform);
            Add<Image>(nameTag.transform);
            Add<Collider>(nameTag.transform);
            Label(nameTag.transform, "Text", "");
            Ui<Image>(Ui<Image>(nameTag.transform, "BackgroundImage"), "AvatarImage");

            GameObject ftp = Prefab("RiderFtp");
            Add<Canvas>(ftp.transform);
            Add<Outline>(Label(ftp.transform, "FtpLabel", "FTP"));
            Add<Outline>(Label(ftp.transform, "FtpValue", ""));
            Image progress = Ui<Image>(Ui<Image>(ftp.transform, "FtpProgressBackground"), "FtpProgress");
            // Rect(0,0,2,1) covers the whole 2x1 strip, white then red. The pivot Vector2.zero is
            // the sprite's bottom-left corner.
            progress.sprite = Sprite.Create(Strip(Color.white, new Color(1, 0, 0)), new Rect(0, 0, 2, 1), Vector2.zero);

            // The male and female models share the one name tag and FTP templates. The ghost gets
            // neither.
            RouteTrainingController.malePrefab = RiderModel("MaleRider", Sex.Male, false, nameTag, ftp);
            RouteTrainingController.femalePrefab = RiderModel("FemaleRider", Sex.Female, false, nameTag, ftp);
            RouteTrainingController.ghostPrefab = RiderModel("GhostRider", Sex.Male, true, null, null);
        }

        private GameObject RiderModel(string name, Sex sex, bool ghost, GameObject nameTag, GameObject ftp)
        {
            GameObject model = Prefab(name, false);
            Add<Animator>(model.transform);
            Add<LODGroup>(model.transform);
            RouteRiderController controller = Add<RouteRiderController>(model.transform);
            // These fields are set before Fill so that they keep their values. With TitleLayer 5
            // the mask is 1 << 5 = 32, which selects that layer only.
            controller.IsGhostRider = ghost;
            controller.namePrefab = nameTag;
            controller.ftpPrefab = ftp;
            controller.titleScale = 1;
            controller.titleLayerMask = 1 << TitleLayer;
            // Fill runs before the loop because it fills the empty material fields with new
            // Materials, and the parts below share those.
            builder.Fill(controller, true);

            // Male bodies take face and body materials; female bodies take the body material only.
            Material[] body = sex == Sex.Male
                ? new[] { controller.materialFace, controller.materialBody }
                : new[] { controller.materialBody };
            Transform bike = Node(model.transform, "bike", false).transform;
            // Levels lod0 to lod3 each get a body, shoes, helm and bike renderer. Female models
            // also get hair.
            for (int i = 0; i < 4; i++)
            {
                Part(model.transform, "body_lod" + i).materials = body;
                Part(model.transform, "shoes_lod" + i).material = controller.materialShoes;
                Part(model.transform, "helm_lod" + i).material = controller.materialHelm;
                Part(bike, "lod" + i).material = controller.materialBike;
                if (sex == Sex.Female)
                {
                    Part(model.transform, "hair_lod" + i).material = controller.materialHair;
                }
            }
            // Glasses get these two renderers, not one per level.
            Part(model.transform, "glasses_lod12").material = controller.materialGlasses;
            Part(model.transform, "glasses_lod0").material = controller.materialGlasses;
            // Bike skins cover only the first three levels, lod0-skin to lod2-skin.
            for (int i = 0; i < 3; i++)
            {
                Part(bike, $"lod{i}-skin").material = controller.materialBike;
            }
            return model;
        }

        private static MeshRenderer Part(Transform parent, string name)
        {
            // Adds a non-UI child carrying a MeshRenderer and returns the renderer so the caller
            // can set its materials.
            return Add<MeshRenderer>(Node(parent, name, false).transform);
        }
    }
}
