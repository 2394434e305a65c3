using System;
using System.ComponentModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents an event for getting the progress updates when a map is being drawn.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class DrawingProgressChangedEventArgs : ProgressChangedEventArgs
    {
        /// <summary>
        /// The event args only record the handler's choice. Cancel has an effect only if the code
        /// that raised the event reads it back afterwards.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private bool cancel;

        /// <summary>
        /// Both counts are zero unless the four-argument constructor is used, so zero can mean the
        /// counts were not supplied.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private int featuresToDraw;

        [System.Reflection.Obfuscation(Exclude = true)]
        private int featuresDrawn;

        /// <summary>
        /// Initializes a new instance of the DrawingProgressChangedEventArgs class.
        /// </summary>
        public DrawingProgressChangedEventArgs()
            : this(0, null, 0, 0)
        { }

        /// <summary>
        /// Initializes a new instance of the DrawingProgressChangedEventArgs class.
        /// </summary>
        /// <param name="progressPercentage">Sets the progress percentage of the drawing.</param>
        /// <param name="userState">Sets the state of the tiles.</param>
        public DrawingProgressChangedEventArgs(int progressPercentage, object userState)
            : this(progressPercentage, userState, 0, 0)
        { }

        /// <summary>
        /// Initializes a new instance of the DrawingProgressChangedEventArgs class.
        /// </summary>
        /// <param name="progressPercentage">Sets the progress percentage of the drawing.</param>
        /// <param name="userState">Sets the state of the tiles.</param>
        /// <param name="featuresToDraw">Sets the features to draw count.</param>
        /// <param name="featuresDrawn">Sets the features drawn count.</param>
        public DrawingProgressChangedEventArgs(int progressPercentage, object userState, int featuresToDraw, int featuresDrawn)
            : base(progressPercentage, userState)
        {
            // Counts are stored as given, with no check that they are non-negative or that
            // FeaturesDrawn stays within FeaturesToDraw. ProgressPercentage and UserState are held
            // by the base class.
            this.featuresToDraw = featuresToDraw;
            this.featuresDrawn = featuresDrawn;
        }

        /// <summary>
        /// Gets or sets value whether to cancel this process.
        /// </summary>
        public bool Cancel
        {
            get { return this.cancel; }
            set { cancel = value; }
        }

        /// <summary>
        /// Gets the value for features to be drawn count.
        /// </summary>
        public int FeaturesToDraw
        {
            get { return this.featuresToDraw; }
        }

        /// <summary>
        /// Gets the value for drawn features count.
        /// </summary>
        public int FeaturesDrawn
        {
            get { return this.featuresDrawn; }
        }
    }
}
