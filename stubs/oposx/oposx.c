/* Stand-in for the native "oposx" Opus plug-in: libopus at 48 kHz mono, frames of 2880 samples, 4000-byte packets. */
#include <opus/opus.h>

#define RATE 48000
#define FRAME_SIZE 2880
#define MAX_BYTES 4000

OpusEncoder *CreateOpusEncoder(void) {
	int err;
	return opus_encoder_create(RATE, 1, OPUS_APPLICATION_AUDIO, &err);
}

void DestroyOpusEncoder(OpusEncoder *enc) {
	opus_encoder_destroy(enc);
}

OpusDecoder *CreateOpusDecoder(void) {
	int err;
	return opus_decoder_create(RATE, 1, &err);
}

void DestroyOpusDecoder(OpusDecoder *dec) {
	opus_decoder_destroy(dec);
}

/* Encodes one frame of FRAME_SIZE floats; returns the packet length in bytes (negative on error). */
int EncodeAudio(OpusEncoder *enc, const float *in, unsigned char *out) {
	return opus_encode_float(enc, in, FRAME_SIZE, out, MAX_BYTES);
}

/* Decodes one packet into at most FRAME_SIZE floats; returns the number of samples. */
int DecodeAudio(OpusDecoder *dec, const unsigned char *in, int len, float *out) {
	return opus_decode_float(dec, in, len, out, FRAME_SIZE, 0);
}
