/*
 * Two MonoBehaviours serve a bilingual menu. TextTranslator shows one entry from a text or sprite
 * array, chosen by a stored language index. UserGuideWindow builds a modal overlay under
 * menuCanvas in code on first use. The overlay has a header, a close button, and a panel that
 * shows either scrolling guide text or a video player reading a file from streaming assets. Both
 * open paths go through OpenModal, which stops any video and records the current UI selection so
 * that Close can restore it. Video runs from PrepareVideo to Prepare, then to the prepareCompleted
 * handler, which starts playback, while SetPlaybackLabel keeps SimulatorAudio in step.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Shows the text and sprite variant matching the current language; either target may be left unset
/// and is then skipped.
/// </summary>
public class TextTranslator : MonoBehaviour {
    [SerializeField]
    private Text textObj;
    [SerializeField]
    private string[] text;
    [SerializeField]
    private Image imageObj;
    [SerializeField]
    private Sprite[] images;

    /// <summary>
    /// A stored value other than 1, including a missing key, for which GetInt returns 0, yields 0,
    /// so the index is always 0 or 1.
    /// </summary>
    public static int Language => PlayerPrefs.GetInt( "language" ) == 1 ? 1 : 0;

    /// <summary>
    /// Refreshing on every enable picks up a language change made while the object was inactive.
    /// </summary>
    private void OnEnable() => Refresh();

    public void Refresh() {
        // With no Text assigned, it falls back to a Text on the same GameObject.
        if(textObj == null)
            textObj = GetComponent<Text>();
        if(textObj != null && text != null && text.Length > 0)
            textObj.text = text[Mathf.Min( Language, text.Length - 1 )];
        if(imageObj != null && images != null && images.Length > 0)
            imageObj.sprite = images[Mathf.Min( Language, images.Length - 1 )];
    }

    /// <summary>
    /// Replaces the serialized array, with Russian at index 0 and English at 1, the same order
    /// Language selects.
    /// </summary>
    public void SetTranslations( string russian, string english ) {
        text = new[] { russian, english };
        Refresh();
    }
}
/// <summary>
/// Modal window for the user guide and controller video, built from code rather than placed in the
/// scene.
/// </summary>
public class UserGuideWindow : MonoBehaviour {
    private const string ControllerVideoFile = "controller-calibration.webm";
    [SerializeField]
    private TextAsset russianGuide;
    [SerializeField]
    private TextAsset englishGuide;
    [SerializeField]
    private Canvas menuCanvas;
    [SerializeField]
    private Font menuFont;
    [SerializeField]
    private Sprite closeButtonSprite;

    /// <summary>
    /// Stays null until the first OpenModal calls BuildWindow; the video fields stay null until the
    /// first OpenControllerVideo.
    /// </summary>
    private Canvas modal;
    private RectTransform panel;
    private ScrollRect scroll;
    private Text body;
    private Text heading;
    private Text closeLabel;
    private Button closeButton;
    private GameObject previousSelection;
    private RectTransform videoView;
    private VideoPlayer video;
    private AudioSource videoAudio;
    private RawImage videoImage;
    private Button playbackButton;
    private Text playbackLabel;
    private Text videoStatus;
    /// <summary>
    /// Set when playback reaches the end, so that the next toggle restarts through PrepareVideo
    /// instead of resuming.
    /// </summary>
    private bool videoFinished;

    public void Open() {
        OpenModal( "Руководство пользователя", "User Guide" );
        scroll.gameObject.SetActive( true );
        body.text = TextTranslator.Language == 1 ? englishGuide.text : russianGuide.text;
        // The layout is rebuilt before the scroll is reset so the content height reflects the new
        // text; otherwise position 1 would be applied to the previous height.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate( scroll.content );
        Canvas.ForceUpdateCanvases();
        scroll.StopMovement();
        // Position 1 is the top of the content, so the guide always opens at its start.
        scroll.verticalNormalizedPosition = 1f;
    }

    public void OpenControllerVideo() {
        OpenModal( "Видеоинструкция", "Video Instructions" );
        // The guide text and the video share the same panel area, so the scroll view is hidden
        // here.
        scroll.gameObject.SetActive( false );
        if(videoView == null)
            BuildVideoView();
        videoView.gameObject.SetActive( true );
        // The volume is read again on each open, so setting changes apply the next time the video
        // is shown.
        videoAudio.volume = SimulatorSettings.Volume.x;
        PrepareVideo();
    }

    private void OpenModal( string russianTitle, string englishTitle ) {
        if(modal == null)
            BuildWindow();
        // StopVideo hides the video view, so switching from the video to the guide leaves only the
        // text visible; OpenControllerVideo activates the view again afterwards.
        StopVideo();
        heading.text = SimulatorUi.Localize( russianTitle, englishTitle );
        closeLabel.text = SimulatorUi.Localize( "Закрыть", "Close" );
        modal.gameObject.SetActive( true );
        if(EventSystem.current != null) {
            // The selection is captured before the close button takes focus, otherwise the close
            // button itself would be restored on Close.
            previousSelection = EventSystem.current.currentSelectedGameObject;
            closeButton.Select();
        }
    }

    private void Update() {
        // Assigns the texture once the player is prepared if the image has none yet. video being
        // non-null implies the image exists, since both are created in BuildVideoView.
        if(video != null && video.isPrepared && videoImage.texture == null)
            videoImage.texture = video.texture;
        // Escape closes the window only while it is showing.
        if(modal != null && modal.gameObject.activeSelf && Input.GetKeyDown( KeyCode.Escape ))
            Close();
    }

    private void Close() {
        StopVideo();
        modal.gameObject.SetActive( false );
        if(EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject( previousSelection );
    }

    /// <summary>
    /// Stops playback and clears the SimulatorAudio flag when this component or its object is
    /// disabled while the video is shown.
    /// </summary>
    private void OnDisable() => StopVideo();

    private void BuildWindow() {
        var root = SimulatorUi.Rect( menuCanvas.transform, "User Guide Window", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero );
        // A nested Canvas with overrideSorting and sortingOrder 100 draws above menu content with
        // lower orders; the GraphicRaycaster lets its buttons receive clicks.
        modal = root.gameObject.AddComponent<Canvas>();
        modal.overrideSorting = true;
        modal.sortingOrder = 100;
        root.gameObject.AddComponent<GraphicRaycaster>();
        SimulatorUi.Background( root, new Color32( 24, 27, 35, 155 ), true );

        panel = SimulatorUi.Rect( root, "Guide Panel", new Vector2( 0.15f, 0.10f ), new Vector2( 0.85f, 0.90f ), Vector2.zero, Vector2.zero );
        SimulatorUi.Background( panel, SimulatorUi.Panel, true );
        var header = SimulatorUi.Rect( panel, "Header", new Vector2( 0, 1 ), Vector2.one, new Vector2( 0, -106 ), Vector2.zero );
        SimulatorUi.Background( header, new Color32( 246, 246, 246, 255 ) );
        SimulatorUi.Background( SimulatorUi.Rect( header, "Header rule", Vector2.zero, Vector2.right, Vector2.zero, new Vector2( 0, 4 ) ), SimulatorUi.Blue );
        var titleArea = SimulatorUi.Rect( header, "Title", Vector2.zero, Vector2.one, new Vector2( 42, 10 ), new Vector2( -247, -10 ) );
        heading = SimulatorUi.Label( titleArea, menuFont, "", 42, TextAnchor.MiddleLeft );
        // Best fit shrinks long titles from 42 down to 24 so they stay inside the title area.
        heading.resizeTextForBestFit = true;
        heading.resizeTextMinSize = 24;
        heading.resizeTextMaxSize = 42;
        var close = SimulatorUi.Rect( header, "Close", Vector2.one, Vector2.one, new Vector2( -229, -84 ), new Vector2( -28, -22 ) );
        var closeImage = SimulatorUi.Background( close, Color.white, true, closeButtonSprite );
        closeButton = close.gameObject.AddComponent<Button>();
        closeButton.targetGraphic = closeImage;
        // With navigation off, arrow keys cannot move focus away from the close button.
        closeButton.navigation = new Navigation { mode = Navigation.Mode.None };
        closeButton.onClick.AddListener( Close );
        SimulatorAudio.BindButton( closeButton );
        closeLabel = SimulatorUi.Label( SimulatorUi.Rect( close, "Label", Vector2.zero, Vector2.one, new Vector2( 12, 0 ), new Vector2( -5, 0 ) ), menuFont, "", 28, TextAnchor.MiddleCenter );

        // The scroll view is built now; the video view waits until the video is first requested.
        BuildScrollView( panel );
    }

    private void BuildVideoView() {
        videoView = SimulatorUi.Rect( panel, "Controller Video", Vector2.zero, Vector2.one, new Vector2( 32, 29 ), new Vector2( -32, -130 ) );
        var videoArea = SimulatorUi.Rect( videoView, "Video Area", Vector2.zero, Vector2.one, new Vector2( 0, 76 ), Vector2.zero );
        SimulatorUi.Background( videoArea, SimulatorUi.Ink );
        var imageRect = SimulatorUi.Rect( videoArea, "Video Image", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero );
        videoImage = imageRect.gameObject.AddComponent<RawImage>();
        videoImage.raycastTarget = false;
        // The image stays hidden until a prepared frame exists, so no empty texture is drawn.
        videoImage.enabled = false;
        var fit = imageRect.gameObject.AddComponent<AspectRatioFitter>();
        fit.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
        // For AspectRatioFitter the ratio is width over height, so 9/16 = 0.5625 gives a portrait
        // frame, fitted as large as the video area allows.
        fit.aspectRatio = 9f / 16f;

        var buttonRect = SimulatorUi.Rect( videoView, "Playback", Vector2.zero, Vector2.zero, Vector2.zero, new Vector2( 240, 58 ) );
        playbackButton = buttonRect.gameObject.AddComponent<Button>();
        playbackButton.targetGraphic = SimulatorUi.Background( buttonRect, Color.white, true, closeButtonSprite );
        playbackButton.onClick.AddListener( TogglePlayback );
        SimulatorAudio.BindButton( playbackButton );
        playbackLabel = SimulatorUi.Label( SimulatorUi.Rect( buttonRect, "Label", Vector2.zero, Vector2.one, new Vector2( 12, 0 ), new Vector2( -5, 0 ) ), menuFont, "", 26, TextAnchor.MiddleCenter );
        videoStatus = SimulatorUi.Label( SimulatorUi.Rect( videoView, "Video Status", Vector2.zero, Vector2.right, new Vector2( 263, 0 ), new Vector2( 0, 58 ) ), menuFont, "", 24, TextAnchor.MiddleLeft );
        videoAudio = videoView.gameObject.AddComponent<AudioSource>();
        videoAudio.playOnAwake = false;
        video = videoView.gameObject.AddComponent<VideoPlayer>();
        video.playOnAwake = false;
        video.source = VideoSource.Url;
        // APIOnly renders to no target, so frames are shown by copying video.texture to the
        // RawImage.
        video.renderMode = VideoRenderMode.APIOnly;
        // Routing audio track 0 through videoAudio lets the volume set in OpenControllerVideo
        // control loudness.
        video.audioOutputMode = VideoAudioOutputMode.AudioSource;
        video.controlledAudioTrackCount = 1;
        video.EnableAudioTrack( 0, true );
        video.SetTargetAudioSource( 0, videoAudio );
        // Handlers are subscribed here once, since BuildVideoView runs only while videoView is
        // null.
        video.prepareCompleted += OnVideoPrepared;
        video.loopPointReached += OnVideoFinished;
        video.errorReceived += OnVideoError;
    }

    private void PrepareVideo() {
        videoFinished = false;
        videoImage.texture = null;
        videoImage.enabled = false;
        SetPlaybackLabel( false );
        // The button stays disabled until preparation succeeds; a missing file leaves it disabled
        // and skips Prepare.
        playbackButton.interactable = false;
        var assetPath = Path.Combine( Application.streamingAssetsPath, ControllerVideoFile );
        if(!File.Exists( assetPath )) {
            videoStatus.text = SimulatorUi.Localize( "Файл видеоинструкции отсутствует.", "The video file is missing." );
            return;
        }
        videoStatus.text = SimulatorUi.Localize( "Загрузка видео…", "Loading video…" );
        video.url = assetPath;
        video.Prepare();
    }

    private void OnVideoPrepared( VideoPlayer player ) {
        // If the view was hidden before preparation finished, because the window was closed or
        // switched, the video does not start playing.
        if(!videoView.gameObject.activeInHierarchy)
            return;
        videoImage.texture = player.texture;
        videoImage.enabled = true;
        playbackButton.interactable = true;
        videoStatus.text = "";
        PlayVideo();
    }

    /// <summary>
    /// Cycles through three states: a finished video restarts, a playing video pauses, and a
    /// prepared, paused video resumes.
    /// </summary>
    private void TogglePlayback() {
        if(videoFinished) {
            video.Stop();
            // Re-preparing leads back to OnVideoPrepared, which starts playback from the
            // beginning.
            PrepareVideo();
            return;
        }
        if(video.isPlaying) {
            video.Pause();
            SetPlaybackLabel( false );
        } else if(video.isPrepared)
            PlayVideo();
    }

    private void PlayVideo() {
        video.Play();
        SetPlaybackLabel( true );
    }

    private void SetPlaybackLabel( bool playing ) {
        // SimulatorAudio is told on every label change, so its flag follows each play, pause and
        // finish.
        SimulatorAudio.SetGuideVideoPlaying( playing );
        playbackLabel.text = playing
            ? SimulatorUi.Localize( "Пауза", "Pause" )
            : SimulatorUi.Localize( "Воспроизвести", "Play" );
    }

    private void OnVideoFinished( VideoPlayer player ) {
        videoFinished = true;
        SetPlaybackLabel( false );
        // Overrides the Play label that SetPlaybackLabel has just set.
        playbackLabel.text = SimulatorUi.Localize( "С начала", "Replay" );
    }

    private void OnVideoError( VideoPlayer player, string message ) {
        SetPlaybackLabel( false );
        // After an error the button stays disabled until OpenControllerVideo runs PrepareVideo
        // again.
        playbackButton.interactable = false;
        videoStatus.text = SimulatorUi.Localize( "Не удалось воспроизвести видео.", "Could not play the video." );
        Debug.LogWarning( "Controller video: " + message );
    }

    private void StopVideo() {
        // Returns when the view was never built or is already hidden, so OpenModal, Close and
        // OnDisable can all call it.
        if(video == null || !videoView.gameObject.activeSelf)
            return;
        video.Stop();
        // Hiding the view also makes a later prepareCompleted callback return without playing.
        videoView.gameObject.SetActive( false );
        videoImage.texture = null;
        SimulatorAudio.SetGuideVideoPlaying( false );
    }

    private void BuildScrollView( RectTransform panel ) {
        var scrollArea = SimulatorUi.Rect( panel, "Scroll View", Vector2.zero, Vector2.one, new Vector2( 32, 29 ), new Vector2( -62, -131 ) );
        var viewport = SimulatorUi.Rect( scrollArea, "Viewport", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero );
        SimulatorUi.Background( viewport, Color.clear, true );
        // RectMask2D clips the guide text to the viewport.
        viewport.gameObject.AddComponent<RectMask2D>();
        scroll = scrollArea.gameObject.AddComponent<ScrollRect>();
        scroll.viewport = viewport;
        scroll.horizontal = false;
        // Clamped movement stops scrolling at the content edges without an elastic overshoot.
        scroll.movementType = ScrollRect.MovementType.Clamped;
        scroll.scrollSensitivity = 65f;

        var content = SimulatorUi.Rect( viewport, "Content", Vector2.up, Vector2.one, Vector2.zero, Vector2.zero, new Vector2( 0, 1 ) );
        var layout = content.gameObject.AddComponent<VerticalLayoutGroup>();
        layout.padding = new RectOffset( 14, 14, 4, 18 );
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandHeight = false;
        // The layout group controls the label's width and height, and the size fitter sets the
        // content height to the text's preferred height, which gives the ScrollRect its scroll
        // range.
        var fitter = content.gameObject.AddComponent<ContentSizeFitter>();
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        body = SimulatorUi.Label( SimulatorUi.Rect( content, "Guide Text", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero ), Resources.GetBuiltinResource<Font>( "Arial.ttf" ), "", 29, TextAnchor.UpperLeft );
        body.lineSpacing = 1.18f;
        // Overflow keeps long text from being cut off vertically, so its full height feeds the
        // layout.
        body.verticalOverflow = VerticalWrapMode.Overflow;
        scroll.content = content;

        var barArea = SimulatorUi.Rect( panel, "Scroll Bar", new Vector2( 1, 0 ), Vector2.one, new Vector2( -43, 29 ), new Vector2( -29, -131 ) );
        SimulatorUi.Background( barArea, new Color32( 204, 207, 213, 255 ), true );
        var scrollbar = barArea.gameObject.AddComponent<Scrollbar>();
        var area = SimulatorUi.Rect( barArea, "Sliding Area", Vector2.zero, Vector2.one, new Vector2( 1, 1 ), new Vector2( -1, -1 ) );
        var thumb = SimulatorUi.Rect( area, "Thumb", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero );
        scrollbar.targetGraphic = SimulatorUi.Background( thumb, SimulatorUi.Blue, true );
        scrollbar.handleRect = thumb;
        scrollbar.navigation = new Navigation { mode = Navigation.Mode.None };
        // BottomToTop matches verticalNormalizedPosition, where 1 is the top of the content.
        scrollbar.direction = Scrollbar.Direction.BottomToTop;
        scroll.verticalScrollbar = scrollbar;
    }
}
