/*
 * Streams the local player's microphone to every client as raw float samples. On the local player,
 * Start opens a looping one-second recording and starts a coroutine. About 14 times a second the
 * coroutine sends the samples recorded since the last send to the server, which relays them to
 * every client. Each client's copy then replaces its AudioSource clip with that chunk and plays
 * it. Mute state takes the same relay as a single bit.
 */
using MLAPI;
using MLAPI.Messaging;
using MLAPI.Serialization.Pooled;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MicrophoneHandler : NetworkedBehaviour
{

    /// <summary>
    /// Sample rate for both the recording and the received clips, so playback speed matches the
    /// recording.
    /// </summary>
    private int FREQUENCY = 8000;
    /// <summary>
    /// Sends happen every 1/14 second, about 571 samples at 8000 Hz each time.
    /// </summary>
    private int SAMPLES_PER_SECOND = 14;

    public int default_range = 20;
    /// <summary>
    /// Recording position at the previous send; each chunk runs from here to the current position.
    /// </summary>
    private int lastSample;
    private bool sendMic = true;
    public AudioSource _audioSource;

    private AudioClip microphoneClip;

    void Start()
    {
        if (_audioSource == null)
        {
            _audioSource = gameObject.GetComponentInChildren<AudioSource>();
        }
        _audioSource.maxDistance = default_range;

        if (IsLocalPlayer)
        {
            InitiateMicrophone(true);
            // The local source is silenced because the relay also sends this player's voice back
            // to it.
            _audioSource.volume = 0;
            StartCoroutine(SendAudioSample());
        }
    }

    private IEnumerator SendAudioSample()
    {
        yield return new WaitForSeconds(1f / SAMPLES_PER_SECOND);
        if (sendMic)
        {
            using (PooledBitStream stream = PooledBitStream.Get())
            {
                using (PooledBitWriter writer = PooledBitWriter.Get(stream))
                {
                    int pos = Microphone.GetPosition(null);
                    // Adding the clip length before the modulo handles wrap-around: with 8000
                    // samples, lastSample 7800 and pos 200 give (200 - 7800 + 8000) % 8000 = 400.
                    int diff = (pos - lastSample + microphoneClip.samples) % microphoneClip.samples;
                    if (diff > 0)
                    {
                        float[] samples = new float[diff * microphoneClip.channels];
                        microphoneClip.GetData(samples, lastSample);
                        byte[] sampleBytes = ToByteArray(samples);
                        writer.WriteByteArray(sampleBytes);
                        InvokeServerRpcPerformance(OnServerReceived, stream, "AudioTransport");
                    }
                    lastSample = pos;
                }
            }
        }
        else if (!sendMic && _audioSource.isPlaying)
        {
            InitiateMicrophone(false);
        }
        // Each run starts the next, forming a single send loop that checks sendMic every time.
        StartCoroutine(SendAudioSample());
    }

    [ServerRPC]
    void OnServerReceived(ulong clientId, Stream stream)
    {
        InvokeClientRpcOnEveryonePerformance(OnClientReceived, stream, "AudioTransport");
    }

    [ClientRPC]
    public void OnClientReceived(ulong clientId, Stream stream)
    {
        using (PooledBitReader reader = PooledBitReader.Get(stream))
        {
            float[] samples = ToFloatArray(reader.ReadByteArray());

            // Prepare our audiosource
            if (_audioSource.clip != microphoneClip)
            {
                Destroy(_audioSource.clip);
            }
            // One mono clip is made per packet, sized to the received count: 571 samples last
            // about 0.07 s.
            _audioSource.clip = AudioClip.Create("Voice Chat Received from Server", samples.Length, 1, FREQUENCY, false);
            _audioSource.clip.SetData(samples, 0);

            // Play only if not played yet
            if (!_audioSource.isPlaying)
            {
                _audioSource.Play();
            }

        }
    }

    [ServerRPC]
    void OnServerMuteUser(ulong clientId, Stream stream)
    {
        InvokeClientRpcOnEveryonePerformance(OnClientMuteUser, stream, "FragTransport");
    }

    [ClientRPC]
    public void OnClientMuteUser(ulong clientId, Stream stream)
    {
        bool mute;
        using (PooledBitReader reader = PooledBitReader.Get(stream))
        {
            mute = reader.ReadBit();
        }
        // Muting clears and stops the clip; unmuting only lifts the flag, and playback resumes
        // with the next chunk.
        if (mute)
        {
            _audioSource.clip = null;
            _audioSource.Stop();
            _audioSource.mute = true;
        }
        else
        {
            _audioSource.mute = false;
        }
    }

    /// <summary>
    /// Passing true starts recording and sends an unmute bit. Passing false sends a mute bit and
    /// clears sendMic, which stops SendAudioSample from sending.
    /// </summary>
    public void InitiateMicrophone(bool initiate)
    {
        if (initiate)
        {
            // Start recording from microphone
            microphoneClip = Microphone.Start(null, true, 1, FREQUENCY);
            // Wait until the recording has started
            while (Microphone.GetPosition(null) < 0) { }

            sendMic = true;
            _audioSource.clip = microphoneClip;

            using (PooledBitStream stream = PooledBitStream.Get())
            {
                using (PooledBitWriter writer = PooledBitWriter.Get(stream))
                {
                    writer.WriteBit(false);
                    InvokeServerRpcPerformance(OnServerMuteUser, stream, "FragTransport");
                }
            }
        }
        else if (!initiate)
        {

            using (PooledBitStream stream = PooledBitStream.Get())
            {
                using (PooledBitWriter writer = PooledBitWriter.Get(stream))
                {
                    writer.WriteBit(true);
                    InvokeServerRpcPerformance(OnServerMuteUser, stream, "FragTransport");
                }
            }

            sendMic = false;
            _audioSource.clip = null;
        }
    }

    // Converter
    public byte[] ToByteArray(float[] floatArray)
    {
        // Each float takes four bytes, so 3 samples become 12 bytes, in BitConverter's machine
        // byte order.
        byte[] byteArray = new byte[floatArray.Length * 4];
        int pos = 0;
        foreach (float f in floatArray)
        {
            Array.Copy(BitConverter.GetBytes(f), 0, byteArray, pos, 4);
            pos += 4;
        }
        return byteArray;
    }

    public float[] ToFloatArray(byte[] byteArray)
    {
        // Expects a length that is a multiple of four, as ToByteArray produces.
        float[] floatArray = new float[byteArray.Length / 4];
        for (int i = 0; i < byteArray.Length; i += 4)
        {
            floatArray[i / 4] = BitConverter.ToSingle(byteArray, i);
        }
        return floatArray;
    }
}
