/*
 * Holds two integers set at construction and returns them through DetachMenu and SearchServer.
 * Both fields are public and can be changed afterwards.
 */
namespace AudioEngine
{
    public class Vector
    {
        public Vector(int childHandler, int sessionPosition)
        {
            this.childHandler = childHandler;
            this.sessionPosition = sessionPosition;
        }
        public int DetachMenu
        {
            get { return childHandler; }
        }
        public int SearchServer
        {
            get { return sessionPosition; }
        }
        public int childHandler;
        public int sessionPosition;
    }
}
