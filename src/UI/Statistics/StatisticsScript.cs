/*
 * Shows ride and route statistics for the main rider of a route training and fits the panel to
 * phone screens and to a global UI scale. Initialize stores the training controller and unit
 * system and starts a timer that calls UpdateStatistics, which rewrites the view's value texts
 * from rider samples and route data. SetPhoneSize destroys the cadence, FTP and W/kg tabs and
 * records a shrunk cell size, which SetPhoneGlobalScaling later divides by the scale. The desktop
 * path instead shows or hides those tabs by scale thresholds.
 */
using System;
using Assets.Scripts.Utils.Units;
using Assets.Scripts.Riders;
using System.Collections.Generic;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Formatters;
using Assets.Scripts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Statistics
{
    /// <summary>
    /// Holds the Text, Canvas and layout references of the statistics panel; being serializable
    /// lets Unity fill it from the inspector. UpdateStatistics writes the W/kg, FTP and cadence
    /// texts only while the matching tab is not null.
    /// </summary>
    [Serializable]
    public struct StatisticsView
    {
        public Text Distance;
        public Text DistanceUnits;
        public Text DistanceToFinish;
        public Text DistanceToFinishUnits;
        public Text ElevationGain;
        public Text ElevationGainUnits;
        public Text TSS;
        public Text IF;
        public Text AvgPower;
        public Text MaxPower;
        public Text AvgSpeed;
        public Text MaxSpeed;
        public Text SpeedUnits;
        public Text AvgSlope;
        public Text MaxSlope;
        public Text AvgWpKg;
        public Text MaxWpKg;
        public Text Energy;
        public Text AvgHeartRate;
        public Text MaxHeartRate;
        public Text AvgCadence;
        public Text MaxCadence;
        public Text AvgFTP;
        public Text MaxFTP;
        public Text ActivityStatisticsTitle;
        public Text RouteStatisticsTitle;

        public Canvas DistanceTab;
        public Canvas DistanceToFinishTab;
        public Canvas ElevationGainTab;
        public Canvas SlopeTab;
        public Canvas PowerTab;
        public Canvas WpKgTab;
        public Canvas FtpTab;
        public Canvas TssTab;
        public Canvas SpeedTab;
        public Canvas EnergyTab;
        public Canvas HeartRateTab;
        public Canvas CadenceTab;
        public GridLayoutGroup routeStatsItems;
        public GridLayoutGroup activityStatsItems;
        public VerticalLayoutGroup stats;
        public VerticalLayoutGroup routeStats;
        public VerticalLayoutGroup activityStats;

        /// <summary>
        /// Builds a new list on each read, with the twelve tab canvases in a fixed order.
        /// Unassigned or destroyed tabs go in as they are, so callers must check each entry for
        /// null.
        /// </summary>
        public List<Canvas> Tabs
        {
            get
            {
                List<Canvas> tabs = new List<Canvas>();
                tabs.Add(DistanceTab);
                tabs.Add(DistanceToFinishTab);
                tabs.Add(ElevationGainTab);
                tabs.Add(SlopeTab);
                tabs.Add(PowerTab);
                tabs.Add(WpKgTab);
                tabs.Add(FtpTab);
                tabs.Add(TssTab);
                tabs.Add(SpeedTab);
                tabs.Add(EnergyTab);
                tabs.Add(HeartRateTab);
                tabs.Add(CadenceTab);

                return tabs;
            }
        }
    }

    public class StatisticsScript : PhoneSizeScalingScript, IGlobalScalingUIScript
    {
        public StatisticsView view;
        public bool Initialized { get; private set; }
        private RouteTrainingController trainingController;
        private UnitSystem units;
        /// <summary>
        /// Phone layouts shrink tabs and grid cells to 70%; the z scale stays 1, so only the flat
        /// size changes.
        /// </summary>
        private const float PhoneSizeScaleValue = 0.7f;
        private static readonly Vector3 PhoneSizeScale = new Vector3(PhoneSizeScaleValue, PhoneSizeScaleValue, 1.0f);
        /// <summary>
        /// Phone cell size at a UI scale of 1, recorded by SetPhoneSize. It stays zero until then,
        /// so SetPhoneGlobalScaling depends on SetPhoneSize having run first.
        /// </summary>
        private Vector2 defaultPhoneCellSize = Vector2.zero;

        private const float UpdateInterval = 0.5f;
        private const string NotAvailable = "N/A";
        private const int DefaultTitleFontSize = 24;

        /// <summary>
        /// Only the first call takes effect: it stores the controller and units and then starts the
        /// timer. A later call returns early, so the controller and units cannot be swapped this
        /// way.
        /// </summary>
        public void Initialize(RouteTrainingController trainingController, UnitSystem unitSystem)
        {
            if (Initialized)
                return;

            this.trainingController = trainingController;
            units = unitSystem;
            Initialized = true;

            // The method is found by its name string, so renaming UpdateStatistics without
            // changing this string and the one in OnDestroy stops the updates. The first run
            // happens at once, then every 0.5 s.
            InvokeRepeating("UpdateStatistics", 0.0f, UpdateInterval);
        }

        void OnDestroy()
        {
            CancelInvoke("UpdateStatistics");
        }

        /// <summary>
        /// Runs on the timer. Reads the main rider's distance, climb and sample statistics and the
        /// route's slopes, and writes each as text. Nothing changes while there is no main rider.
        /// </summary>
        private void UpdateStatistics()
        {
            RouteRealRider mainRider = trainingController.MainRider;
            if (mainRider == null) return;

            // Distance
            string[] distanceParts = VTUnits.FormatDistanceParts(mainRider.Distance, units);
            view.Distance.text = distanceParts[0];
            view.DistanceUnits.text = distanceParts[1];

            // Distance to finish
            string[] distanceToFinishParts = VTUnits.FormatDistanceParts(trainingController.Route.Length - mainRider.RouteDistance, units);
            view.DistanceToFinish.text = distanceToFinishParts[0];
            view.DistanceToFinishUnits.text = distanceToFinishParts[1];

            // Elevation gain
            string[] elevationGainParts = VTUnits.FormatClimbParts(mainRider.Climb, units);
            view.ElevationGain.text = elevationGainParts[0];
            view.ElevationGainUnits.text = elevationGainParts[1];

            // Power, power/kg, FTP
            double avgPower = mainRider.GetAverageValue(SampleType.Power);
            // A NaN average shows as N/A in the power field and in the derived W/kg and FTP fields
            // together.
            if (!Double.IsNaN(avgPower))
            {
                view.AvgPower.text = VTUnits.FormatPowerParts(avgPower)[0];

                // These tabs are destroyed in the phone layout, so their texts are written only
                // while the tab still exists.
                if (view.WpKgTab != null)
                {
                    // Watts per kilogram of rider weight, e.g. 200 W at 80 kg gives 2.50.
                    view.AvgWpKg.text = (avgPower / mainRider.Weight).ToString("0.00");
                }

                if (view.FtpTab != null)
                {
                    // Percent of the rider's FTP, e.g. 200 W against an FTP of 250 gives 80.
                    view.AvgFTP.text = (avgPower / mainRider.FTP * 100).ToString("0");
                }
            }
            else
            {
                view.AvgPower.text = NotAvailable;

                if (view.WpKgTab != null)
                {
                    view.AvgWpKg.text = NotAvailable;
                }

                if (view.FtpTab != null)
                {
                    view.AvgFTP.text = NotAvailable;
                }
            }

            double minPower, maxPower;
            // A false result means no extremes are known, and all three max fields show N/A. The
            // minimum is read but not used.
            if (mainRider.GetExtremeValues(SampleType.Power, out minPower, out maxPower))
            {
                view.MaxPower.text = VTUnits.FormatPowerParts( maxPower )[0];

                if (view.WpKgTab != null)
                {
                    view.MaxWpKg.text = (maxPower / mainRider.Weight).ToString("0.00");
                }

                if (view.FtpTab != null)
                {
                    view.MaxFTP.text = (maxPower / mainRider.FTP * 100).ToString("0");
                }
            }
            else
            {
                view.MaxPower.text = NotAvailable;

                if (view.WpKgTab != null)
                {
                    view.MaxWpKg.text = NotAvailable;
                }

                if (view.FtpTab != null)
                {
                    view.MaxFTP.text = NotAvailable;
                }
            }

            // Speed
            double avgSpeed = mainRider.GetAverageValue(SampleType.Speed);
            // Speed falls back to 0 instead of N/A, so an empty ride shows zero speed with its
            // unit label still set. The shared unit label comes from the average, and the max
            // reuses it.
            if (Double.IsNaN(avgSpeed)) avgSpeed = 0.0;
            string[] avgSpeedParts = VTUnits.FormatSpeedParts(avgSpeed, units);
            view.AvgSpeed.text = avgSpeedParts[0];
            view.SpeedUnits.text = avgSpeedParts[1];

            double minSpeed, maxSpeed;
            // A missing maximum also shows as zero speed.
            if (!mainRider.GetExtremeValues(SampleType.Speed, out minSpeed, out maxSpeed))
                maxSpeed = 0.0;

            string[] maxSpeedParts = VTUnits.FormatSpeedParts(maxSpeed, units);
            view.MaxSpeed.text = maxSpeedParts[0];

            // Slope
            string[] avgSlopeParts = VTUnits.FormatSlopeParts(trainingController.Route.AverageSlope);
            view.AvgSlope.text = avgSlopeParts[0];

            string[] maxSlopeParts = VTUnits.FormatSlopeParts(trainingController.Route.MaxSlope);
            view.MaxSlope.text = maxSlopeParts[0];

            // Heart Rate
            double avgHeartRate = mainRider.GetAverageValue(SampleType.HeartRate);
            if (!Double.IsNaN(avgHeartRate))
            {
                var avgHeartRateParts = VTUnits.FormatHeartRateParts(avgHeartRate);
                view.AvgHeartRate.text = avgHeartRateParts[0];
            }
            else
            {
                view.AvgHeartRate.text = NotAvailable;
            }

            double minHeartRate, maxHeartRate;
            if(mainRider.GetExtremeValues(SampleType.HeartRate, out minHeartRate, out maxHeartRate))
            {
                var maxHeartRateParts = VTUnits.FormatHeartRateParts(maxHeartRate);
                view.MaxHeartRate.text = maxHeartRateParts[0];
            }
            else
            {
                view.MaxHeartRate.text = NotAvailable;
            }

            // Cadence
            if (view.CadenceTab != null)
            {
                double avgCadence = mainRider.GetAverageValue(SampleType.Cadence);
                if (!Double.IsNaN(avgCadence))
                {
                    var avgCadenceParts = VTUnits.FormatCadenceParts(avgCadence);
                    view.AvgCadence.text = avgCadenceParts[0];
                }
                else
                {
                    view.AvgCadence.text = NotAvailable;
                }

                double minCadence, maxCadence;
                if (mainRider.GetExtremeValues(SampleType.Cadence, out minCadence, out maxCadence))
                {
                    var maxCadenceParts = VTUnits.FormatCadenceParts(maxCadence);
                    view.MaxCadence.text = maxCadenceParts[0];
                }
                else
                {
                    view.MaxCadence.text = NotAvailable;
                }
            }

            // General
            double tss = mainRider.TrainingStressScore;
            if (!Double.IsNaN(tss))
            {
                // Two decimals, e.g. 0.8567 shows as 0.86; the same format is used for IF.
                view.TSS.text = tss.ToString("0.00");
            }
            else
            {
                view.TSS.text = NotAvailable;
            }

            double intensityFactor = mainRider.IntensityFactor;
            if (!Double.IsNaN(intensityFactor))
            {
                view.IF.text = intensityFactor.ToString("0.00");
            }
            else
            {
                view.IF.text = NotAvailable;
            }

            double workJoule = mainRider.Work;
            if (!Double.IsNaN(workJoule))
            {
                // Work is in joules and shows as whole kilojoules, e.g. 123456 J gives 123.
                double workKilojoule = workJoule.ConvertEnergy(Unit.Joule, Unit.Kilojoule);
                view.Energy.text = workKilojoule.ToString("0");
            }
            else
            {
                // A NaN work value shows 0, not N/A.
                view.Energy.text = "0";
            }
        }

        /// <summary>
        /// Switches to the phone layout. The cadence, FTP and W/kg tabs are destroyed, the
        /// remaining tabs and grid cells shrink to 70%, and spacing is removed. Example: an
        /// activity cell of 200×100 gives route cells of 140×70 and activity cells of 140×120. The
        /// 140×70 size becomes defaultPhoneCellSize for SetPhoneGlobalScaling.
        /// </summary>
        public override void SetPhoneSize()
        {
            phoneSize = true;

            Destroy(view.CadenceTab.gameObject);
            Destroy(view.FtpTab.gameObject);
            Destroy(view.WpKgTab.gameObject);

            // Both grids are sized from the activity grid's current cell size.
            Vector2 cellSize = view.activityStatsItems.cellSize;

            cellSize.x *= PhoneSizeScaleValue;
            cellSize.y *= PhoneSizeScaleValue;
            defaultPhoneCellSize = cellSize;

            // Destroy takes effect at the end of the frame, so the tabs destroyed above may still
            // be scaled here. The null check skips unassigned tabs.
            foreach (Canvas tab in view.Tabs)
                if (tab != null)
                    tab.GetComponent<RectTransform>().localScale = PhoneSizeScale;

            view.routeStatsItems.cellSize = cellSize;

            //Magic number for cell height with icon :(
            cellSize.y += 50;

            view.activityStatsItems.cellSize = cellSize;

            view.routeStats.spacing = 0.0f;
            view.activityStats.spacing = 0.0f;
            view.stats.spacing = 0.0f;

            view.routeStats.padding.top = 50;
        }

        /// <summary>
        /// Picks the phone or desktop rules by the phoneSize flag that SetPhoneSize sets.
        /// </summary>
        public void SetGlobalUIScale(float scale)
        {
            if (phoneSize)
            {
                SetPhoneGlobalScaling(scale);
            }
            else
            {
                SetDesktopGlobalScaling(scale);
            }
        }

        /// <summary>
        /// Recomputes phone sizes from the stored scale-1 values, so repeated calls do not
        /// compound. Example with scale 1.5 and a stored 140×70 cell: tabs scale to about 0.47,
        /// route cells become about 93.3×46.7, activity cells about 93.3×108.7 (46.7 + 50 + 12),
        /// and titles use font size 16.
        /// </summary>
        private void SetPhoneGlobalScaling(float scale)
        {
            foreach (Canvas tab in view.Tabs)
            {
                if (tab != null)
                    tab.GetComponent<RectTransform>().localScale = PhoneSizeScale / scale;
            }

            Vector2 cellSize = defaultPhoneCellSize;

            cellSize.x /= scale;
            cellSize.y /= scale;

            view.routeStatsItems.cellSize = cellSize;

            cellSize.y += 50 + 8 * scale; // Magic number for cell height with icon

            view.activityStatsItems.cellSize = cellSize;

            // The int cast truncates, e.g. scale 1.1 gives 21.8 and so 21.
            view.ActivityStatisticsTitle.fontSize = (int)(DefaultTitleFontSize / scale);
            view.RouteStatisticsTitle.fontSize = (int)(DefaultTitleFontSize / scale);
        }

        /// <summary>
        /// Works by thresholds rather than sizes. Up to 1.2 the extra tabs show and the grid flows
        /// freely; from 1.2 the list spacing is zero; from 1.3 the extra tabs hide and the grid has
        /// one column. At exactly 1.2 the first two blocks both run. Between 1.2 and 1.3 the tabs
        /// keep whatever state the last call left.
        /// </summary>
        private void SetDesktopGlobalScaling(float scale)
        {
            if (scale <= 1.2f)
            {
                // Enabling tabs if scaling is normal
                view.CadenceTab.gameObject.SetActive(true);
                view.FtpTab.gameObject.SetActive(true);
                view.WpKgTab.gameObject.SetActive(true);

                // Resetting size constraints
                view.activityStatsItems.constraint = GridLayoutGroup.Constraint.Flexible;
            }

            if (scale >= 1.2f)
            {
                // Resizing the spacing between activity and route statistics
                view.routeStats.spacing = 0.0f;
                view.activityStats.spacing = 0.0f;
            }

            if (scale >= 1.3f)
            {
                // Disabling tabs if scaling is too big
                view.CadenceTab.gameObject.SetActive(false);
                view.FtpTab.gameObject.SetActive(false);
                view.WpKgTab.gameObject.SetActive(false);

                // Resizing the statistics columns to 1
                view.activityStatsItems.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                view.activityStatsItems.constraintCount = 1;
            }
        }
    }
}
