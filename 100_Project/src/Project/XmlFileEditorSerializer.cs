/*
 * Event arguments carrying a tag name and its TagAssignmentData. Both properties are plain
 * read-write fields with no checks, so either may be null.
 */
using System;
using PRIRORA.ProjectLib;

namespace Project {
    internal class XmlFileEditorSerializer: EventArgs {
        private string tag;
        private TagAssignmentData data;

        public string Tag {
            get {
                return tag;
            }
            set {
                tag = value;
            }
        }

        public TagAssignmentData Data {
            get {
                return data;
            }
            set {
                data = value;
            }
        }
    }
}
