// Stand-in of the Unity engine: colours, materials, textures, the webcam, sound, the microphone, the animator and UI.
// The webcam and the microphone are devices: they give a generated picture and a generated tone.
using System;
using System.Collections.Generic;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

        public static Color white => new Color(1, 1, 1, 1);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
    }

    public class Renderer : Component
    {
        Material instance;
        public Material material
        {
            // Unity copies the renderer's shared material on first access; here a new white
            // material is made instead.
            get => instance ??= new Material();
            set => instance = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
    }

    public class Sprite : Object
    {
    }

    public class Animator : Behaviour
    {
        Dictionary<string, int> values = new Dictionary<string, int>();
        public void SetInteger(string name, int value) => values[name] = value;
        public int GetInteger(string name) => values.GetValueOrDefault(name);
    }

    public enum TextureFormat
    {
        RGB24
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public void SetPixels32(Color32[] colors) => pixels = colors;

        public byte[] EncodeToJPG(int quality)
        {
            using var image = new Image<Rgb24>(width, height);
            for (int i = 0; i < pixels.Length; i++)
                image[i % width, i / width] = new Rgb24(pixels[i].r, pixels[i].g, pixels[i].b);
            var output = new MemoryStream();
            image.SaveAsJpeg(output, new JpegEncoder { Quality = quality });
            return output.ToArray();
        }

        /// <summary>
        /// Only the size is taken from the image. Unity also loads its pixels, which stay unchanged
        /// here.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            using var image = Image.Load<Rgb24>(data);
            width = image.Width;
            height = image.Height;
            return true;
        }
    }

    public class WebCamTexture : Texture
    {
        public bool isPlaying { get; private set; }

        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS)
        {
            // Keeps the requested size, whereas Unity's size comes from the device and can differ.
            width = requestedWidth;
            height = requestedHeight;
        }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public Color32[] GetPixels32()
        {
            var picture = new Color32[width * height];
            int shift = (int)(Time.time * 60);
            for (int i = 0; i < picture.Length; i++)
                picture[i] = new Color32((byte)(i % width + shift), (byte)(i / width), (byte)shift, 255);
            return picture;
        }
    }

    public class AudioClip : Object
    {
        internal float[] data;
        public int channels { get; private set; }
        public int samples => data.Length / channels;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, channels = channels, data = new float[lengthSamples * channels] };

        public bool GetData(float[] target, int offsetSamples)
        {
            for (int i = 0; i < target.Length; i++)
                target[i] = data[(offsetSamples * channels + i) % data.Length];
            return true;
        }

        public bool SetData(float[] source, int offsetSamples)
        {
            for (int i = 0; i < source.Length; i++)
                data[(offsetSamples * channels + i) % data.Length] = source[i];
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public float maxDistance = 500;
        public AudioClip clip;
        public bool mute;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop; in Unity it turns false when a non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public static class Microphone
    {
        static float started;
        static int frequency;
        static AudioClip recording;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            Microphone.frequency = frequency;
            started = Time.time;
            recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            for (int i = 0; i < recording.data.Length; i++)
                recording.data[i] = 0.5f * MathF.Sin(2 * MathF.PI * 440 * i / frequency);
            return recording;
        }

        /// <summary>
        /// Wraps at the clip's end even when loop was false, where Unity stops recording.
        /// </summary>
        public static int GetPosition(string deviceName) => (int)((Time.time - started) * frequency) % recording.samples;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Button : Behaviour
    {
    }

    public class Toggle : Behaviour
    {
    }

    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class InputField : Behaviour
    {
        public string text = "";
        public Graphic placeholder;
        public ColorBlock colors;
    }
}
