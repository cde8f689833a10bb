// Stand-in for Unity's built-in components and assets: renderers, sprites, camera, animator,
// audio, text assets from Resources, and WWW (a real HTTP GET). Nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Renderer : Component
    {
        /// <summary>A unit sprite scaled by its transform.</summary>
        public Bounds bounds { get { return new Bounds { size = transform.localScale }; } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }

    public class Texture2D : Object
    {
        public int width, height;
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { return Engine.All().Select(go => go.GetComponent<Camera>()).FirstOrDefault(camera => camera != null); }
        }

        /// <summary>A plain mapping: screen and world points are the same.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>The triggers set and not reset, in the order they were set.</summary>
        public readonly List<string> triggers = new List<string>();

        public void SetTrigger(string name)
        {
            triggers.Remove(name);
            triggers.Add(name);
        }

        public void ResetTrigger(string name)
        {
            triggers.Remove(name);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public bool mute;
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>A text file shipped with the game: Resources/path.txt beside it.</summary>
        public static Object Load(string path, Type type)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            return File.Exists(file) ? new TextAsset { name = path, text = File.ReadAllText(file) } : null;
        }
    }

    /// <summary>A real HTTP GET; no answer gives empty text.</summary>
    public class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<byte[]> download;

        public WWW(string url)
        {
            download = Get(url);
        }

        static async Task<byte[]> Get(string url)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    return await response.Content.ReadAsByteArrayAsync();
                }
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        public bool isDone { get { return download.IsCompleted; } }

        public string text { get { return Encoding.UTF8.GetString(download.Result); } }

        /// <summary>Width and height come from the PNG header.</summary>
        public Texture2D texture
        {
            get
            {
                byte[] png = download.Result;
                return png.Length < 24 ? new Texture2D() : new Texture2D { width = BigEndian(png, 16), height = BigEndian(png, 20) };
            }
        }

        static int BigEndian(byte[] bytes, int at)
        {
            return bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
        }
    }
}
