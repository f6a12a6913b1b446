/*
 * Tracks progress through a fixed number of stages given at construction. Each EditFile call
 * completes one stage and raises the urlID event, and FindEditor turns the completed count into a
 * whole percentage. Completing past the total throws, and DeployBuilder drops event subscribers
 * when called with true.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class ActionType : TextFileHelper
    {
        private readonly int categoryHeader;
        public event EventHandler urlID;
        private int windowCount;

        public ActionType(int sessionPosition)
        {
            categoryHeader = sessionPosition;
        }

        public int ReplaceConnection => categoryHeader;

        public int CompletedStageCount
        {
            get { return windowCount; }
            private set { windowCount = value; }
        }

        public int FindEditor
        {
            get
            {
                // Rounds up and clamps to 0–100: 1 of 3 stages gives 0.3333 × 100 = 33.33,
                // reported as 34.
                var num = CompletedStageCount / (float)categoryHeader;
                return OptionsDesigner.DisposeMenu((int)Math.Ceiling(num * 100f), 0, 100);
            }
        }

        public bool GenerateDockingPane => ReplaceConnection == CompletedStageCount;

        public void EditFile()
        {
            // With a total of zero this is true from the start, so every call throws.
            if (GenerateDockingPane)
            {
                throw new InvalidOperationException("All stages already completed");
            }
            CompletedStageCount++;
            JoinBookmark();
        }

        private void JoinBookmark()
        {
            var num = urlID;
            num?.Invoke(this, EventArgs.Empty);
        }

        protected override void DeployBuilder(bool sessionPosition)
        {
            try
            {
                if (!sessionPosition)
                {
                    return;
                }
                urlID = null;
            }
            finally
            {
                base.DeployBuilder(sessionPosition);
            }
        }
    }
}
