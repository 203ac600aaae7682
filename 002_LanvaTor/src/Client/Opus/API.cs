/*
 * Declares the native libopus calls used to create, use and destroy Opus encoders and decoders
 * through P/Invoke with the Cdecl convention. Each create call returns an opaque state handle that
 * is passed as the first argument to the encode or decode call and must finally be released with
 * the matching destroy call.
 */
using System;
using System.Runtime.InteropServices;

namespace LanvaTor.Client.Opus
{
    class API
    {
        [DllImport("libopus-0", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr opus_encoder_create(int Fs, int channels, int application, out IntPtr error);

        [DllImport("libopus-0", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void opus_encoder_destroy(IntPtr encoder);

        /// <summary>
        /// Per libopus, encoding returns the packet length in bytes and decoding returns samples
        /// per channel, with negative values for errors; both output buffers are unmanaged memory.
        /// </summary>
        [DllImport("libopus-0", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 opus_encode_float(IntPtr st, [In] float[] pcm, Int32 frame_size, IntPtr data, Int32 max_data_bytes);

        [DllImport("libopus-0", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr opus_decoder_create(int Fs, Int32 channels, out IntPtr error);

        [DllImport("libopus-0", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void opus_decoder_destroy(IntPtr decoder);

        [DllImport("libopus-0", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 opus_decode_float(IntPtr st, [In] byte[] data, Int32 len, IntPtr pcm, Int32 frame_size, Int32 decode_fec);
    }
}
