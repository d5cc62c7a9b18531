// Stand-in for the phone: the Java bridge to the app's Android activity, its gallery picker and its
// gallery folder (see ../../README.md). The ad stand-in shows no banner, so it sends nothing.
using System;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        protected readonly string mClassName;

        public AndroidJavaObject(string className) { mClassName = className; }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            // Only UnityPlayer.currentActivity is known here, while Unity reads any static Java
            // field through JNI.
            if (mClassName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
            {
                return (FieldType)(object)new AndroidJavaObject("currentActivity");
            }
            throw new Exception("no static field " + fieldName + " in " + mClassName);
        }

        /// <summary>The activity's OpenPhoto and SavePhotoToSD; each answers with a message to "UI".</summary>
        public void Call(string methodName, params object[] args)
        {
            if (mClassName != "currentActivity") throw new Exception("no method " + methodName + " in " + mClassName);
            // Unity's Call runs the Java method, but here OpenPhoto and SavePhotoToSD are imitated
            // with file copies and a queued reply.
            if (methodName == "OpenPhoto")
            {
                string picked = Host.PickedFile;
                Host.PickedFile = null;
                if (picked == null) return;
                string path = Path.Combine((string)args[0], Path.GetFileName(picked));
                File.Copy(picked, path, true);
                Host.SendMessage("UI", "OpenPhoto", path);
            }
            else if (methodName == "SavePhotoToSD")
            {
                try
                {
                    Directory.CreateDirectory(Host.GalleryPath);
                    int n = 1;
                    while (File.Exists(Path.Combine(Host.GalleryPath, "Photo_" + n + ".jpg"))) n++;
                    string saved = Path.Combine(Host.GalleryPath, "Photo_" + n + ".jpg");
                    File.Copy((string)args[0], saved);
                    Host.SendMessage("UI", "ShowSavePhotoSuccessMessage", saved);
                }
                catch (Exception e)
                {
                    Host.SendMessage("UI", "ShowSavePhotoFailedMessage", e.Message);
                }
            }
            else
            {
                throw new Exception("no method " + methodName + " in the activity");
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
