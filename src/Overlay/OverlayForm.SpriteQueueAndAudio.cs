/*
 * Prepares the sprite parts of one game object for drawing, and handles the overlay's server
 * messages, music and sound effects. QueueObjectSpritesAsync culls the object against the view. It
 * picks an animation frame and turns each part into a Direct2D bitmap, which it caches in
 * spritePool by a SpriteItem key. It then rents a Sprite for each part into activeItems. Outgoing
 * text goes through SendLineAsync, one writer at a time under renderGate. Music plays on the
 * shared AudioOutput through musicReader, while each sound effect gets its own DirectSoundOut
 * tracked in activePlayers under playersLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using NAudio.Wave;
using Vortice.Mathematics;
using Vortice.Direct2D1;
using App.Strings;
using App.Common;
using Dialogs;
using Quavarex;

namespace Overlay{
public partial class OverlayForm:System.Windows.Forms.Form{
/// <summary>
/// When true, the bitmap key and the sheet keys built in QueueObjectSpritesAsync use an alternate
/// string prefix, so they read from a separate set of cached images.
/// </summary>
private bool IsCaptureEnabled2;
/// <summary>
/// DX and DY are the object's offset from the hover point, and the object is rejected unless DX
/// lies between -4 and ViewWidth+3 and DY between -7 and ViewHeight+3. The animation frame is
/// animationPhase modulo the frame-id count; for example, phase 7 with 3 ids picks index 1. For
/// each part, target.preorder indexed by the part's Height chooses the variant, falling back to 0
/// when there is only one variant or the index is too large. For idx 13 on layer 3, the frame
/// advances by animationPhase%3, but only when the next source has the same FrameCount.
/// </summary>
private async Task<bool>QueueObjectSpritesAsync(GameObject target){target.DX=target.OX-(int)HoverX;target.DY=target.OY-(int)HoverY;if(target.DX<=-5||target.DX>=ViewWidth+4||target.DY<=-8||target.DY>=ViewHeight+4)return false;if(!TryGetValidIndex(target,StringTable.GetString717(),out int spriteId))return false;string prefix=StringTable.GetString1818();if(IsCaptureEnabled2)prefix=StringTable.GetString1819();List<Frame>frames=ResourceLoader.EffectImages.GetFrames((uint)spriteId);if(frames==null||!ResourceLoader.EffectImages.Contains((uint)spriteId))return false;string bitmapKey=prefix+StringTable.GetString1820();if(!cachedBitmaps.TryGetValue(bitmapKey,out CachedBitmap bitmap))
{bitmap=LoadCachedBitmap(bitmapKey);cachedBitmaps.TryAdd(bitmapKey,bitmap);}if(target.idxs<0||target.idxs>=frames.Count)return false;uint[]frameIds=frames[target.idxs].GetIds();if(frameIds.Length==0)return false;uint frameId=frameIds[(int)(uint)(animationPhase%frameIds.Length)];List<SpriteData>parts=ResourceLoader.EffectImages.GetSprites((uint)spriteId,frameId);if(parts==null)return false;for(int partIndex=0;partIndex<parts.Count;partIndex++)
{BrightnessFilter filter=new BrightnessFilter();SpriteData part=parts[partIndex];List<uint>variants=part.Frames;int variant=target.preorder[(int)part.Height];if(variants.Count==1||variant>=variants.Count)variant=0;if(variants[variant]<0)continue;uint frame=variants[variant];if(target.idx==13&&part.Height==3)
{uint step=animationPhase%3;if(step!=0){SpriteSource? current=bitmap?.GetSource(frame);SpriteSource? next=bitmap?.GetSource(frame+step);if(current!=null&&next!=null&&next.FrameCount==current.FrameCount)frame+=step;}}SpriteSource? source=bitmap?.GetSource(frame);if(source==null)continue;uint imageId=source.FrameCount;uint imageIndex=source.Duration;if(part.Height==1&&target.preorder[1]==1)imageIndex=1;string label=StringTable.GetString31();string sheetKey=$"{prefix}{StringTable.GetString606()}{imageId.ToString(StringTable.GetString430())}{StringTable.GetString607()}";if(!imageSources.TryGetValue(sheetKey,out SpriteSheet2 sheet))
{sheet=ResourceLoader.LoadStreetMap(sheetKey,0);imageSources[sheetKey]=sheet;}filter.Pixels=null;if(IsMuted)
{string logKey=$"{StringTable.GetString1821()}{target.no}{StringTable.GetString135()}{part.Height}{StringTable.GetString135()}{frameId}";if(!lastSeen.ContainsKey(logKey))
{lastSeen[logKey]=DateTime.Now;int imageWidth=0,imageHeight=0;try{PixelImage? image=sheet.GetImage(imageIndex);if(image!=null){imageWidth=image.Width;imageHeight=image.Height;}}catch{}AppendLine(StringTable.GetString1822()+target.no+StringTable.GetString1823()+target.preorder[4]+StringTable.GetString1824()+target.OX+StringTable.GetString1825()+target.OY+StringTable.GetString1826()+frameId+StringTable.GetString1827()+part.Height+StringTable.GetString679()+part.OffsetX+StringTable.GetString387()+part.OffsetY+StringTable.GetString680()+part.AtlasX+StringTable.GetString387()+part.AtlasY+StringTable.GetString1828()+part.BoundLeft+StringTable.GetString387()+part.BoundBottom+StringTable.GetString1829()+part.BoundTop+StringTable.GetString1830()+imageWidth+StringTable.GetString385()+imageHeight);}}filter.Width=(int)(part.AtlasX-part.OffsetX);int height=(int)(part.AtlasY-part.OffsetY);ID2D1Bitmap? drawBitmap=null;target.EY=height;uint layer=part.Height;var key=new SpriteItem(2,target.no,frame,layer,part.Width,imageIndex);
// Every part overwrites EY, so after the loop it holds the pixel height (AtlasY minus OffsetY) of
// the last part handled.
target.EY=height;
if(!spritePool.TryGet(key,out ID2D1Bitmap? cached))
{if((part.Id&4)==4)
{filter.Pixels=sheet?.GetImage(imageIndex)?.ExtractColorKeyRegion((int)part.OffsetX,(int)part.OffsetY,filter.Width,height);}else{filter.Pixels=sheet?.GetImage(imageIndex)?.ExtractPixels((int)part.OffsetX,(int)part.OffsetY,filter.Width,height);if(filter.Pixels!=null&&part.Height>=1&&filter.Width>0&&height>0&&filter.Pixels.Length>=filter.Width*height*4&&target.itemColord[(int)part.Height])
{int red=0,green=0,blue=0;if(target.itemColor!=null&&target.itemColor.TryGetValue((int)layer,out ItemColorTable color))
{red=color?.r??0;green=color?.g??0;blue=color?.b??0;}part.SourceTop=red;part.SourceRight=green;part.SourceBottom=blue;filter.RedOffset=(byte)(part.SourceTop);filter.GreenOffset=(byte)(part.SourceRight);filter.BlueOffset=(byte)(part.SourceBottom);Parallel.For(0,height,filter.ApplyBrightness);}}if(filter.Pixels!=null&&filter.Width>0&&height>0&&filter.Pixels.Length>=filter.Width*height*4)
{Vortice.DCommon.PixelFormat pixelFormat=new Vortice.DCommon.PixelFormat(Vortice.DXGI.Format.B8G8R8A8_UNorm,Vortice.DCommon.AlphaMode.Premultiplied);BitmapProperties properties=new BitmapProperties(pixelFormat);unsafe{fixed(byte*pixels=filter.Pixels)
{nint pixelPointer=(nint)pixels;ID2D1Bitmap created=RenderTarget.CreateBitmap(new SizeI(filter.Width,height),pixelPointer,(uint)(filter.Width*4),properties);spritePool.Add(key,created);drawBitmap=created;}}}}
else{if(cached==null)continue;drawBitmap=cached;}target.RY=(int)HoverY*32-part.BoundBottom;Sprite sprite=SpritePool.Rent();sprite.ResetWithOwner(target.DX,target.DY,target.DX,target.DY,label,part,source,drawBitmap,target);activeItems.Add(sprite);}if(target.idx==13)
{if(target.preorder[6]==1)
{try{RenderSprite(target,parts,bitmap,prefix);}catch{}}}return true;}
/// <summary>
/// Sends one message to the game server: every caller's request goes out through SendLineAsync.
/// </summary>
public Task<bool>ValidateAsync(string text){return SendLineAsync(text);}
/// <summary>
/// The music the server chose: SongPath names it, Progress is its position in seconds when the
/// server set it at LastUpdateTime.
/// </summary>
public string SongPath=StringTable.GetString31();
public double Progress;
/// <summary>
/// The stream AudioOutput currently plays; PlayAudio disposes it before opening a new one, so at
/// most one music reader is open at a time.
/// </summary>
private WaveStream musicReader;
/// <summary>
/// Plays SongPath on AudioOutput from the given second, from the music folder like PlayMusicAsync.
/// Nothing plays while the music option (SettingBuffer7) is off or the file is missing; the volume
/// is the music volume setting (SettingBuffer12).
/// </summary>
public void PlayAudio(double position){try{AudioOutput.Stop();musicReader?.Dispose();musicReader=null;if(SettingBuffer7.ToString()==StringTable.GetString158()||string.IsNullOrEmpty(SongPath)||SongPath==StringTable.GetString31())return;
// The path resolves against the current directory. A missing file returns after the previous music
// was already stopped, which leaves silence.
string path=Path.GetFullPath(Path.Combine(StringTable.GetString1842(),StringTable.GetString1843(),SongPath+StringTable.GetString1844()));if(!File.Exists(path))return;musicReader=OpenAudioReader(path);
// Seeking happens only for a position strictly inside the track, so 250 seconds on a 200-second
// track starts from the beginning. A volume setting of 80 gives 0.8, and a parse failure lands in
// the catch and is only written to the console.
if(position>0d&&position<musicReader.TotalTime.TotalSeconds)musicReader.CurrentTime=TimeSpan.FromSeconds(position);AudioOutput.Init(musicReader);AudioOutput.Volume=audioMuted?0f:float.Parse(SettingBuffer12.ToString())*0.01f;AudioOutput.Play();}
catch(Exception ex){Console.WriteLine(StringTable.GetString1840()+ex.Message);}}
/// <summary>
/// The music position now: where the server put it plus the time since.
/// </summary>
public double GetElapsedSeconds(){return Progress+(DateTime.Now-LastUpdateTime).TotalSeconds;}
/// <summary>
/// Opens a sound or music file for NAudio; the format follows the file.
/// </summary>
private WaveStream OpenAudioReader(string path){return new AudioFileReader(path);}
/// <summary>
/// Shared by all instances. Because SetAudioMuted returns early when the value is unchanged, muting
/// twice cannot overwrite volumeScale with 0.
/// </summary>
private static bool audioMuted;
/// <summary>
/// Mutes or unmutes the music. The volume the music had is kept in volumeScale, so unmuting
/// restores it.
/// </summary>
public static void SetAudioMuted(bool muted){if(audioMuted==muted)return;audioMuted=muted;OverlayForm form=Current;if(form==null)return;
// With no Current form, the flag still changes but no volume is touched. Errors from the output
// device are ignored.
try{if(muted){form.volumeScale=form.AudioOutput.Volume;form.AudioOutput.Volume=0f;}else{form.AudioOutput.Volume=form.volumeScale;}}catch{}}
/// <summary>
/// With the mute option on, the music is muted while another application is active.
/// </summary>
public void UpdateAudioMute(){SetAudioMuted(AudioEnabled&&AudioMuteOption&&!isActive);}
/// <summary>
/// The text gets a terminator appended and is encoded as UTF-8. The gate is awaited for up to 5000
/// ms. On timeout, the log shows at most the first 80 characters and the call returns false. The
/// gate is released only if it was acquired, so a timed-out caller cannot release another caller's
/// slot.
/// </summary>
private async Task<bool>SendLineAsync(string text){byte[]payloadBytes=Encoding.UTF8.GetBytes(text+StringTable.GetString72());bool gotLock=false;try{try{gotLock=await
renderGate.WaitAsync(5000);if(!gotLock)
{try{Logger.LogError(StringTable.GetString1831(),new TimeoutException(StringTable.GetString1832()+text.Substring(0,Math.Min(80,text.Length))));}catch{}return false;}
// Only a connected, writable stream is written to. A missing connection or a write exception
// yields false rather than an error.
if(tcpClient!=null&&tcpClient.Connected&&tcpStream!=null&&tcpStream.CanWrite)
{await tcpStream.WriteAsync(payloadBytes,0,payloadBytes.Length);return true;}}catch{}}finally{if(gotLock)
{try{renderGate.Release();}catch{}}}return false;}
/// <summary>
/// The method contains no await, so it runs to completion on the caller's thread. The stop handler
/// is attached before Init, and the player is registered in activePlayers before Play, so it is
/// tracked from the start. On failure, a message is shown and both the stream and the player are
/// disposed. The volume comes from SettingBuffer5 as a percentage.
/// </summary>
public async Task PlayEffectAsync(string fileName){WaveStopRelease handler=new WaveStopRelease();handler.Owner=this;if(string.IsNullOrEmpty(fileName))return;if(SettingBuffer4.ToString()!=StringTable.GetString158())
{string path=Path.GetFullPath(Path.Combine(StringTable.GetString1837(),StringTable.GetString1838(),fileName+StringTable.GetString1839()));if(!File.Exists(path))return;if(SettingBuffer6.ToString()==StringTable.GetString159())
{try{new System.Media.SoundPlayer(path).Play();}catch(Exception ex){Console.WriteLine(StringTable.GetString1840()+ex.Message);}return;}handler.Player=null;handler.Stream=null;try
{WaveChannel32 channel=new WaveChannel32(OpenAudioReader(path)){Volume=float.Parse(SettingBuffer5.ToString())*0.01f,PadWithZeroes=false};handler.Stream=channel;handler.Player=new DirectSoundOut();handler.Player.PlaybackStopped+=handler.OnPlayerStopped;handler.Player.Init(handler.Stream);lock(playersLock)
{activePlayers.Add(handler.Player);}handler.Player.Play();}catch(Exception ex)
{MessageDialog.ShowMessage(StringTable.GetString1841()+ex.Message,StringTable.GetString529());handler.Stream?.Dispose();handler.Player?.Dispose();}}}
/// <summary>
/// The path uses the same folder strings as PlayEffectAsync. PlayFileAsync is not awaited, but
/// because it has no await itself, its work finishes before this call returns.
/// </summary>
public async Task PlaySoundAsync(string fileName){if(fileName==StringTable.GetString31())return;string path=Path.Combine(StringTable.GetString1837(),StringTable.GetString1838(),fileName+StringTable.GetString1839());
PlayFileAsync(path);}
/// <summary>
/// The player is added to activePlayers under playersLock before Play starts. A missing file plays
/// nothing, as the system's PlaySound does (Mono's SoundPlayer would fail on a pool thread).
/// </summary>
public async Task PlayFileAsync(string fullPath){WaveStopHandler handler=new WaveStopHandler();handler.Owner=this;if(SettingBuffer1.ToString()!=StringTable.GetString158())
{string path=Path.GetFullPath(fullPath);if(!File.Exists(path))return;Uri uri=new Uri(path);if(SettingBuffer3.ToString()==StringTable.GetString159())
{new System.Media.SoundPlayer(uri.AbsoluteUri).Play();}else{handler.Player=null;handler.Stream=null;try
{WaveChannel32 channel=new WaveChannel32(OpenAudioReader(path)){Volume=float.Parse(SettingBuffer2.ToString())*0.01f,PadWithZeroes=false};handler.Stream=channel;handler.Player=new DirectSoundOut();handler.Player.PlaybackStopped+=handler.OnStopped;handler.Player.Init(handler.Stream);lock(playersLock)
{activePlayers.Add(handler.Player);}handler.Player.Play();}catch(Exception ex)
{MessageDialog.ShowMessage(StringTable.GetString1841()+ex.Message,StringTable.GetString529());handler.Stream?.Dispose();handler.Player?.Dispose();}}}}
/// <summary>
/// Although the path uses the music folder strings, playback goes through PlayFileAsync. It is
/// therefore governed by SettingBuffer1, 2 and 3 rather than AudioOutput and the music volume.
/// </summary>
public async Task PlayMusicAsync(string fileName){if(fileName==StringTable.GetString31())return;string path=Path.Combine(StringTable.GetString1842(),
StringTable.GetString1843(),fileName+StringTable.GetString1844());PlayFileAsync(path);}
/// <summary>
/// As an async void method, any exception would escape to the synchronization context, so
/// everything is caught. The one-second delay is followed by a check that the window still has a
/// live handle before logging.
/// </summary>
public async void ShowStatusLater(string text){try{await Task.Delay(1000);if(IsHandleCreated&&!IsDisposed)
{LogWindowState(text);}}catch{}}}}
