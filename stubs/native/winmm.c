/* Stand-in for the functions of Windows' winmm.dll that NAudio's wave output calls for its volume:
 * there is no sound device here. The volume is kept as the device keeps it, so what the program
 * sets is what it reads back; nothing is played. */
static unsigned int volume = 0xFFFFFFFFu;

unsigned int waveOutSetVolume(void *waveOut, unsigned int newVolume)
{
    (void)waveOut;
    volume = newVolume;
    return 0; /* MMSYSERR_NOERROR */
}

unsigned int waveOutGetVolume(void *waveOut, unsigned int *currentVolume)
{
    (void)waveOut;
    *currentVolume = volume;
    return 0;
}
