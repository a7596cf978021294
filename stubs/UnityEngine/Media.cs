// Stands in for the engine's media types: AudioSource/AudioClip (playing lasts clip.length simulated seconds), Animator, Sprite, Texture2D, Mesh, MeshFilter, MeshRenderer, Material, Shader.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length = 1;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        double end = -1;
        public void Play() => end = clip == null ? -1 : Engine.Now + clip.length;
        public void Stop() => end = -1;
        public bool isPlaying => Engine.Now < end;
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public string state;   // the last state played (stand-in only, for the host and tests)
        public void Play(string stateName) => state = stateName;
    }

    public class Sprite : Object { }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;
        public Vector2[] uv;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }
}
