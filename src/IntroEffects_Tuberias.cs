/*
 * Runs one of several intro animations on its GameObject, moving it, scaling it or fading its
 * material, picked by the effect field. Awake caches the transform, start position, scale and
 * material, then SelectEffect puts the chosen setup method in OnInitialize. Start runs that setup
 * when initializeOnStart is set; otherwise ShowUp or ShowUpOnly run it later. Setup adds a
 * per-frame step to OnEffect, which Update runs, or LateUpdate when the object has a Camera.
 * ShowOff swaps that step for the effect's shutdown, which ends in Clear: Clear broadcasts the
 * configured messages and can destroy the object.
 */
using UnityEngine;

/// <summary>
/// USER GUIDE:
/// 
/// - If you want to find a delegate by using its internal address debug: IntroEffects.PrintDelegates();
/// </summary>
public class IntroEffects_Tuberias : MonoBehaviour
{
    /// <summary>
    /// Shared signature for both hooks: OnInitialize holds the chosen effect's setup, and OnEffect
    /// holds the step run once per frame.
    /// </summary>
    private delegate void EffectMethod();
    private EffectMethod OnEffect;
    private EffectMethod OnInitialize;

    /// <summary>
    /// SelectEffect and ShowOff both branch on this value. A value neither switch handles leaves
    /// both hooks as they were.
    /// </summary>
    public enum Effect
    {
        GLITCH,
        LINEAR_EASE,
        SMOOTH_EASE,
        INVERSE_LINEAR_EASE,
        INVERSE_SMOOTH_EASE,
        ACCELERATION_EASE,
        POP_FADE,
        SHRINK,
        POP,
        SHRINK_POP
    }

    /// <summary>
    /// easeTime is passed to SmoothDamp as smoothTime. direction is not normalized, so the starting
    /// offset is its length times easeLength.
    /// </summary>
    [System.Serializable]    
    public class InverseSmoothEaseArgs
    {
        public float easeTime;
        public float easeLength;
        public Vector3 direction;
        public bool isEffectLocal;

        /// <summary>
        /// Kept between frames because SmoothDamp reads and updates it through ref.
        /// </summary>
        [HideInInspector]
        public Vector3 currentVelocity;

        /// <summary>
        /// Holds the offset start position that InitializeInverseSmoothEase computes.
        /// </summary>
        [HideInInspector]
        public Vector3 finalPosition;

        //Constructor
        public InverseSmoothEaseArgs()
        {
            easeTime = 1.5f;
            easeLength = 100;
            isEffectLocal = true;
            direction = Vector3.forward;
        }
    }
    /// <summary>
    /// When false, Start does nothing, and setup waits for ShowUp or ShowUpOnly.
    /// </summary>
    public bool initializeOnStart = true;
    public InverseSmoothEaseArgs inverseSmoothEaseArgs = new InverseSmoothEaseArgs();
    
    /// <summary>
    /// direction is normalized before use, so the object travels exactly easeLength toward the
    /// destination.
    /// </summary>
    [System.Serializable]    
    public class SmoothEaseArgs
    {
        public float easeTime;
        public float easeLength;
        public Vector3 direction;
        public bool isEffectLocal;

        [HideInInspector]
        public Vector3 currentVelocity;

        //Constructor
        public SmoothEaseArgs()
        {
            easeTime = 1.5f;
            easeLength = 100;
            isEffectLocal = true;
            direction = Vector3.forward;
        }
    }
    public SmoothEaseArgs smoothEaseArgs = new SmoothEaseArgs();

    /// <summary>
    /// direction is used without normalizing, so the distance covered is its length times
    /// easeLength.
    /// </summary>
    [System.Serializable]    
    public class LinearEaseArgs
    {
        public float easeTime;
        public float easeLength;
        public Vector3 direction;
        public bool isEffectLocal;

        /// <summary>
        /// This is progress as a fraction of the run, not frame time. It goes from 0 past 1 in
        /// easeTime seconds.
        /// </summary>
        [HideInInspector]
        public float deltaTime;

        //Constructor
        public LinearEaseArgs()
        {
            easeTime = 1.5f;
            easeLength = 100;
            isEffectLocal = true;
            direction = Vector3.forward;
        }
    }
    public LinearEaseArgs linearEaseArgs = new LinearEaseArgs();

    /// <summary>
    /// No duration is set: the run lasts until the object passes the destination. acceleration is
    /// in units per second squared.
    /// </summary>
    [System.Serializable]    
    public class AccelerationEaseArgs
    {
        public float easeLength;
        public Vector3 direction;
        public bool isEffectLocal;
        public float acceleration;

        [HideInInspector]
        public float velocity;

        //Constructor
        public AccelerationEaseArgs()
        {
            easeLength = 100;
            isEffectLocal = true;
            direction = Vector3.forward;
            acceleration = 9.31f;
            velocity = 0;
        }
    }
    public AccelerationEaseArgs accelerationEaseArgs = new AccelerationEaseArgs();

    /// <summary>
    /// startSize and endSize multiply initialScale. scaleSpeed is a percent growth applied each
    /// frame, so 10 means ×1.1 per frame.
    /// </summary>
    [System.Serializable]    
    public class PopFadeArgs
    {
        public float startSize;
        public float endSize;
        public float scaleSpeed;

        /// <summary>
        /// Seconds the object holds at full size and opacity before fading out.
        /// </summary>
        public float showOffTime;

        [HideInInspector]
        public float elapsedTime;

        /// <summary>
        /// Alpha change per second. 1 fades in over one second; 6 fades out from full in about 0.17
        /// seconds.
        /// </summary>
        public float colorInSpeed;
        public float colorOutSpeed;

        /// <summary>
        /// Shader color property that the pop-fade reads and writes on cachedMaterial.
        /// </summary>
        [HideInInspector]
        public string colorProperty;

        [HideInInspector]
        public bool popFadeInEnded;

        //Constructor
        public PopFadeArgs()
        {
            startSize = 0.4f;
            endSize = 2.4f;
            scaleSpeed = 10.0f;

            showOffTime = 0.5f;
            elapsedTime = 0.0f;

            colorInSpeed = 1.0f;
            colorOutSpeed = 6.0f;

            colorProperty = "_Color";
            popFadeInEnded = false;
        }
    }
    public PopFadeArgs popFadeArgs = new PopFadeArgs();
    /// <summary>
    /// White with zero alpha; the pop-fade starts from it.
    /// </summary>
    private Color transparent = new Color(1f, 1f, 1f, 0f);

    /// <summary>
    /// scaleSpeed is a percent shrink per frame: 0.1 multiplies the scale by 0.999 each frame.
    /// </summary>
    [System.Serializable]    
    public class ShrinkArgs
    {
        public float scaleSpeed;

        public float showOffTime;

        [HideInInspector]
        public float elapsedTime;
        
        [HideInInspector]
        public bool shrinkEnded;

        //Constructor
        public ShrinkArgs()
        {
            scaleSpeed = 0.1f;

            showOffTime = 0.5f;
            elapsedTime = 0.0f;

            shrinkEnded = false;
        }
    }
    public ShrinkArgs shrinkArgs = new ShrinkArgs();

    [System.Serializable]
    public class PopArgs
    {
        public float scaleSpeed;

        public float showOffTime;

        [HideInInspector]
        public float elapsedTime;

        [HideInInspector]
        public bool shrinkEnded;

        /// <summary>
        /// Target x scale, copied from initialScale when setup runs.
        /// </summary>
        [HideInInspector]
        public float scaleOriginal;

        //Constructor
        public PopArgs()
        {
            scaleOriginal = 0.0f;
            scaleSpeed = 0.1f;

            showOffTime = 0.5f;
            elapsedTime = 0.0f;

            shrinkEnded = false;
        }
    }
    public PopArgs popArgs = new PopArgs();

    /// <summary>
    /// scaleSpeed 10 gives ×0.9 per frame while shrinking and ×1.1 per frame while growing back.
    /// </summary>
    [System.Serializable]    
    public class ShrinkPopFadeArgs
    {
        public float scaleSpeed;

        public float showOffTime;

        [HideInInspector]        
        public float elapsedTime;
        
        [HideInInspector]
        public bool shrinkPopEnded;

        [HideInInspector]
        public float scaleOriginal;

        //Constructor
        public ShrinkPopFadeArgs()
        {
            scaleOriginal = 0.0f;
            scaleSpeed = 10.0f;

            showOffTime = 0.5f;
            elapsedTime = 0.0f;

            shrinkPopEnded = false;
        }
    }
    public ShrinkPopFadeArgs shrinkPopArgs = new ShrinkPopFadeArgs();

    public Effect effect;

    /// <summary>
    /// Ease and pop-fade steps call ShowOff at their end only when this is set. Shrink, Pop and
    /// ShrinkPop call it either way, and Glitch never does.
    /// </summary>
    public bool showOffOnEndingEffect;
    public bool destroyOnShowOff;

    /// <summary>
    /// Clear sends every name in OnClearMethodsNames to every non-null object here.
    /// </summary>
    public GameObject[] OnClearBehaviours;
    public string[] OnClearMethodsNames;

    /// <summary>
    /// Null means the ease starts from the current position. Only SetDestination and the smooth and
    /// acceleration setups assign it.
    /// </summary>
    private Vector3Object destination;
    private Vector3Object origin;

    private Transform myTransform;
    /// <summary>
    /// Public, but Initialize replaces it with the scene position at Awake. A finished linear ease
    /// moves it to the end point.
    /// </summary>
    public Vector3 initialPosition;
    private Vector3 initialScale;
    private Vector3 transformRelativeDirection;
    private Material cachedMaterial;
    private Camera thisCamera;
    /// <summary>
    /// Set by ShowUpOnly. The next Clear is then skipped once.
    /// </summary>
    private bool hideOnce;
    /// <summary>
    /// Glitch phase: true while growing, false once x scale has reached 1.4.
    /// </summary>
    private bool dir;
    private bool dirSeg;
    /// <summary>
    /// Tint alpha used by GlitchOff. It starts at 0.5 and drops by 0.05 each frame.
    /// </summary>
    private float degradado;
    private bool endedGlitch;
    /// <summary>
    /// Ratio of remaining distance to easeLength below which the smooth eases count as finished.
    /// </summary>
    private float minError = 0.008f;

    void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Caching happens at Awake, so the start position and scale are read before any effect moves
    /// the object. A Camera decides between Update and LateUpdate. A renderer is optional here, but
    /// the pop-fade needs cachedMaterial.
    /// </summary>
    void Initialize()
    {
        myTransform = transform;
        thisCamera = GetComponent<Camera>();

        initialPosition = transform.position;
        initialScale = transform.localScale;

        if (renderer != null)
        {
            // sharedMaterial is the asset shared by every renderer using it, so pop-fade color
            // changes show on all of them.
            cachedMaterial = renderer.sharedMaterial;
        }

        SelectEffect();
    }

    /// <summary>
    /// Adds with +=, so calling this twice without clearing would run setup twice. ResetInitialize
    /// clears OnInitialize first, and ShowUpMethod calls this only when OnInitialize is null.
    /// </summary>
    private void SelectEffect()
    {
        switch (effect)
        {
            case Effect.GLITCH:
                OnInitialize += InitializeGlitch;
                break;
            case Effect.LINEAR_EASE:
                OnInitialize += InitializeLinearEase;
                break;
            case Effect.SMOOTH_EASE:
                OnInitialize += InitializeSmoothEase;
                break;
            case Effect.INVERSE_SMOOTH_EASE:
                OnInitialize += InitializeInverseSmoothEase;
                break;
            case Effect.ACCELERATION_EASE:
                OnInitialize += InitializeAccelerationEase;
                break;
            case Effect.POP_FADE:
                OnInitialize += InitializePopFade;
                break;
            case Effect.SHRINK:
                OnInitialize += InitializeShrink;
                break;
            case Effect.POP:
                OnInitialize += InitializePop;
                break;
            case Effect.SHRINK_POP:
                OnInitialize += InitializeShrinkPop;
                break;
        }
    }

    /// <summary>
    /// Restarts setup whatever initializeOnStart is. OnInitialize stays assigned afterward.
    /// </summary>
    public void ResetInitialize()
    {
        OnInitialize = null;
        SelectEffect();
        if (OnInitialize != null)
        {
            OnInitialize();
        }
    }

    /// <summary>
    /// OnInitialize is not cleared here. With initializeOnStart true, ShowUpMethod then ignores
    /// every call.
    /// </summary>
    void Start()
    {
        if (initializeOnStart == true)
        {
            if (OnInitialize != null)
            {
                OnInitialize();
            }
        }
    }

    /// <summary>
    /// Exactly one of Update and LateUpdate runs the effect each frame. Camera objects use
    /// LateUpdate, after other scripts have moved things that frame.
    /// </summary>
    void Update()
    {

        if (thisCamera == null)
        {
            if (OnEffect != null)
                OnEffect();
        }
    }

    void LateUpdate()
    {
        if (thisCamera != null)
        {
            if (OnEffect != null)
                OnEffect();
        }
    }

    /// <summary>
    /// Has to run before the smooth or acceleration setup, since only those read destination.
    /// </summary>
    void SetDestination(Vector3 v_destination)
    {
        destination = v_destination;
    }

    #region InverseSmoothEase
    /// <summary>
    /// Moves the object back against direction by easeLength, so the per-frame step can glide it
    /// forward onto initialPosition. In local mode the direction is turned by the current rotation.
    /// </summary>
    void InitializeInverseSmoothEase()
    {
        if (inverseSmoothEaseArgs.isEffectLocal == true)
        {
            Vector3 inverseTransformRelativeDirection = myTransform.TransformDirection(-inverseSmoothEaseArgs.direction);
            myTransform.position = initialPosition + inverseTransformRelativeDirection * inverseSmoothEaseArgs.easeLength;
            inverseSmoothEaseArgs.finalPosition = myTransform.position;
        }
        else
        {
            myTransform.position = initialPosition - (inverseSmoothEaseArgs.direction * inverseSmoothEaseArgs.easeLength);
        }

        inverseSmoothEaseArgs.finalPosition = myTransform.position;

        OnEffect += InverseSmoothEase;
    }

    
    /// <summary>
    /// Both branches make the same SmoothDamp call toward initialPosition, so isEffectLocal affects
    /// only the setup.
    /// </summary>
    void InverseSmoothEase()
    {
     
        if (inverseSmoothEaseArgs.isEffectLocal == true)
        {
            myTransform.position = Vector3.SmoothDamp(myTransform.position, initialPosition, ref inverseSmoothEaseArgs.currentVelocity, inverseSmoothEaseArgs.easeTime);
        }
        else
        {
            myTransform.position = Vector3.SmoothDamp(myTransform.position, initialPosition, ref inverseSmoothEaseArgs.currentVelocity, inverseSmoothEaseArgs.easeTime);
        }
        // Remaining distance divided by easeLength. With easeLength 100, the effect ends within
        // 0.8 units of the start point.
        if (((initialPosition - myTransform.position).magnitude) / inverseSmoothEaseArgs.easeLength < minError && showOffOnEndingEffect == true)
        {
            ShowOff();
        }
    }

    /// <summary>
    /// ShowOff already nulls OnEffect; this repeats it, then runs Clear.
    /// </summary>
    void InverseSmoothEaseOff()
    {
        OnEffect = null;
        Clear();
    }
    #endregion

    #region SmoothEase
    /// <summary>
    /// Example: position (0,0,0), direction forward, easeLength 100, no rotation → destination
    /// (0,0,100). With a destination set, the offset is added to it. Running setup again therefore
    /// pushes the target a further easeLength.
    /// </summary>
    void InitializeSmoothEase()
    {
        if (destination == null)  //If destination is null
        {
            //Just add a smooth effect to my position
            if (smoothEaseArgs.isEffectLocal == true)
            {
                transformRelativeDirection = myTransform.TransformDirection(smoothEaseArgs.direction).normalized;
                destination = myTransform.position + transformRelativeDirection * smoothEaseArgs.easeLength;
            }
            else
            {
                destination = myTransform.position + (smoothEaseArgs.direction.normalized * smoothEaseArgs.easeLength);
            }
        }
        else
        {
            if (smoothEaseArgs.isEffectLocal == true)
            {
                transformRelativeDirection = myTransform.TransformDirection(smoothEaseArgs.direction).normalized;
                destination = Vector3Object.ToVector3(destination) + transformRelativeDirection * smoothEaseArgs.easeLength;
            }
            else
            {
                destination = Vector3Object.ToVector3(destination) + (smoothEaseArgs.direction.normalized * smoothEaseArgs.easeLength);
            }
        }

        OnEffect += SmoothEase;
    }

    /// <summary>
    /// Finishes once the remaining distance over easeLength falls below minError. With easeLength
    /// 10, that means within 0.08 units.
    /// </summary>
    void SmoothEase()
    {
        if (linearEaseArgs.isEffectLocal == true)
        {
            myTransform.position = Vector3.SmoothDamp(myTransform.position, Vector3Object.ToVector3(destination), ref smoothEaseArgs.currentVelocity, smoothEaseArgs.easeTime);
        }
        else
        {
            myTransform.position = Vector3.SmoothDamp(myTransform.position, Vector3Object.ToVector3(destination), ref smoothEaseArgs.currentVelocity, smoothEaseArgs.easeTime);
        }
        if (((myTransform.position - Vector3Object.ToVector3(destination)).magnitude) / smoothEaseArgs.easeLength < minError && showOffOnEndingEffect == true)
        {
            ShowOff();
        }
    }
    void SmoothEaseOff()
    {
        OnEffect = null;
        Clear();
    }
    #endregion

    #region LinearEase
    /// <summary>
    /// Snaps back to initialPosition. After a finished run with ShowOff, that is the previous end
    /// point, so runs chain end to end.
    /// </summary>
    void InitializeLinearEase()
    {
        linearEaseArgs.deltaTime = 0.0f;
        myTransform.position = initialPosition;
        OnEffect += LinearEase;
    }

    /// <summary>
    /// Example: easeTime 1.5, easeLength 100, direction forward. At 60 fps progress gains about
    /// 0.011 a frame and reaches 1 after 1.5 s. Vector3.Lerp clamps its fraction, so the object
    /// stops at +100 until the end is handled.
    /// </summary>
    void LinearEase()
    {
        if (linearEaseArgs.isEffectLocal == true)
        {
            // This local hides the field of the same name. It is rebuilt from the current rotation
            // each frame.
            Vector3 transformRelativeDirection = myTransform.TransformDirection(linearEaseArgs.direction);
            myTransform.position = Vector3.Lerp(initialPosition, initialPosition + transformRelativeDirection * linearEaseArgs.easeLength, linearEaseArgs.deltaTime);
        }
        else
        {
            myTransform.position = Vector3.Lerp(initialPosition, initialPosition + linearEaseArgs.direction * linearEaseArgs.easeLength, linearEaseArgs.deltaTime);
        }
        
        //after the ease ended, call show off & and reassign my position as my last position       
        if (linearEaseArgs.deltaTime > 1)
        {
            if (showOffOnEndingEffect == true)
            {
                ShowOff();
                // ShowOff runs first and may destroy the object through Clear. Unity defers
                // destruction to the end of the frame, so these lines still run. The snap and the
                // initialPosition update let the next linear run start here.
                myTransform.position = Vector3.Lerp(initialPosition, initialPosition + (linearEaseArgs.isEffectLocal ? myTransform.TransformDirection(linearEaseArgs.direction) : linearEaseArgs.direction) * linearEaseArgs.easeLength, 1);
                initialPosition = myTransform.position;
            }
        }
        
        // Advanced after the move, so the first frame places the object exactly at
        // initialPosition.
        linearEaseArgs.deltaTime += (Time.deltaTime / linearEaseArgs.easeTime);
        
    }
    
    void LinearEaseOff()
    {
        OnEffect = null;
        Clear();
    }
    #endregion

    #region Glitch
    /// <summary>
    /// Leaves the scale as it is, so the pulse starts from whatever scale the object has.
    /// </summary>
    void InitializeGlitch()
    {
        dir = true;
        degradado = .5f;
        OnEffect += Glitch;
        endedGlitch = false;
    }

    /// <summary>
    /// Example from scale 1: ten frames of +0.04 reach 1.4, then thirteen frames of −0.04 bring x
    /// to about 0.88. Below 0.9 it stops changing and stays there until ShowOff is called.
    /// </summary>
    void Glitch()
    {
        if (dir)
        {
            if (transform.localScale.x < 1.4f)
            {
                transform.localScale = transform.localScale + Vector3.one * 0.04f;
            }
            else if (transform.localScale.x >= 1.4f)
            {
                dir = false;
            }
        }
        else
        {
            if (transform.localScale.x > 0.9f)
            {
                transform.localScale = transform.localScale - Vector3.one * 0.04f;
            }
        }
    }
    /// <summary>
    /// Runs every frame after ShowOff. It widens the object by (0.08, 0.06, 0.08) and lowers the
    /// tint alpha by 0.05. Starting from 0.5, alpha reaches zero in about ten frames.
    /// </summary>
    void GlitchOff()
    {
        transform.localScale = transform.localScale + new Vector3(0.08f, 0.06f, 0.08f);
        degradado -= 0.05f;
        renderer.material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, degradado));
        // endedGlitch keeps this block to one run, since GlitchOff stays in OnEffect for the five
        // seconds before the object is destroyed.
        if (degradado <= 0 && !endedGlitch)
        {              
            transform.position = new Vector3(100, 100, 100);
            renderer.material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
            Clear();
            endedGlitch = true;            
            Destroy(this.gameObject,5);
        }
    }
    #endregion

    #region AccelerationEase
    /// <summary>
    /// Sets destination easeLength along the normalized direction, from the current position or
    /// from an assigned destination. It caches that direction in transformRelativeDirection for the
    /// per-frame step and its end test.
    /// </summary>
    void InitializeAccelerationEase()
    {
        if (destination == null)  //If destination is null
        {
            //Just add a smooth effect to my position
            if (accelerationEaseArgs.isEffectLocal == true)
            {
                transformRelativeDirection = myTransform.TransformDirection(accelerationEaseArgs.direction).normalized;
                destination = myTransform.position + transformRelativeDirection * accelerationEaseArgs.easeLength;
            }
            else
            {
                transformRelativeDirection = accelerationEaseArgs.direction.normalized;
                destination = myTransform.position + (accelerationEaseArgs.direction.normalized * accelerationEaseArgs.easeLength);
            }
        }
        else
        {
            if (accelerationEaseArgs.isEffectLocal == true)
            {
                transformRelativeDirection = myTransform.TransformDirection(accelerationEaseArgs.direction).normalized;
                // Logs the object name, starting destination, direction and length, then the
                // resulting destination.
                print(this.name + ", " + Vector3Object.ToVector3(destination) + ", " + transformRelativeDirection + ", "+ accelerationEaseArgs.easeLength);
                destination = Vector3Object.ToVector3(destination) + (transformRelativeDirection * accelerationEaseArgs.easeLength);
                print(this.name + ", " + Vector3Object.ToVector3(destination));
                
            }
            else
            {
                transformRelativeDirection = accelerationEaseArgs.direction.normalized;
                destination = Vector3Object.ToVector3(destination) + (accelerationEaseArgs.direction.normalized * accelerationEaseArgs.easeLength);
            }
        }

        // Reset so each run starts from rest.
        accelerationEaseArgs.velocity = 0.0f;
        OnEffect += AccelerationEase;
    }

    void AccelerationEase()
    {
        // Velocity is in units per second, so the position moves by it times Time.deltaTime. With
        // acceleration 9.31, the object moves about 9.31 units per second after one second.
        accelerationEaseArgs.velocity += accelerationEaseArgs.acceleration * Time.deltaTime;

        if (accelerationEaseArgs.isEffectLocal == true)
        {
            // Uses the direction cached at setup, so rotating during the run does not steer the
            // object.
            myTransform.position += transformRelativeDirection * accelerationEaseArgs.velocity * Time.deltaTime;
        }
        else
        {
            myTransform.position += accelerationEaseArgs.direction.normalized * accelerationEaseArgs.velocity * Time.deltaTime;
        }

        // The run ends once the object passes the destination along the cached direction, so it
        // may overshoot by up to one frame's step. With easeLength 100 at 60 fps, that is under one
        // unit.
        Vector3 fromDestination = (myTransform.position - Vector3Object.ToVector3(destination));
        // Example: direction forward, easeLength 100, start z=0, destination z=100. At z=99 the
        // dot is (−1)(−100)=100, so it keeps going. At z=100.5 it is −50, so ShowOff runs. With
        // easeLength 0 this vector is zero, and the test never passes.
        Vector3 backwardVector = accelerationEaseArgs.easeLength * -transformRelativeDirection;
        //Cuando el vector apunta en dirección contraria a la que era en un inicio, entonces se termina el efecto
        if ((Vector3.Dot(fromDestination, backwardVector) < 0) && showOffOnEndingEffect == true)
        {
            ShowOff();
        }
    }
    void AccelerationEaseOff()
    {
        OnEffect = null;
        Clear();
    }
    #endregion

    #region PopFade
    /// <summary>
    /// Needs cachedMaterial, which is set only when a renderer exists. Starts transparent at
    /// startSize times the initial scale, 0.4× by default.
    /// </summary>
    void InitializePopFade()
    {
        cachedMaterial.SetColor(popFadeArgs.colorProperty, transparent);
        myTransform.localScale = Vector3.Scale(initialScale, Vector3.one * popFadeArgs.startSize);
        popFadeArgs.elapsedTime = 0.0f;
        popFadeArgs.popFadeInEnded = false;
        OnEffect += PopFade;
    }

    /// <summary>
    /// Three phases. First it fades in and grows to initialScale, then it holds for showOffTime,
    /// then it fades out while growing to endSize. The alpha steps can overshoot 1 or 0, and each
    /// write sets RGB to white.
    /// </summary>
    void PopFade()
    {
        bool opacityCompleted = false;
        //If the color of my material doesn't has the max alpha and popfade in is not complete then fade-in it
        if (cachedMaterial.GetColor(popFadeArgs.colorProperty).a < 1 && !popFadeArgs.popFadeInEnded)
        {
            cachedMaterial.SetColor(popFadeArgs.colorProperty, new Color(1, 1, 1, cachedMaterial.GetColor(popFadeArgs.colorProperty).a + popFadeArgs.colorInSpeed * Time.deltaTime));                
        }
        else
        {
            opacityCompleted = true;
        }

        bool sizeCompleted = false;
        // Example: from 0.4× at ×1.1 per frame, x passes 1× in about ten frames. Only the x
        // component is tested.
        if (myTransform.localScale.x < initialScale.x && !popFadeArgs.popFadeInEnded)
        {
            myTransform.localScale = Vector3.Scale(myTransform.localScale, Vector3.one * (1 + popFadeArgs.scaleSpeed / 100));
        }
        else
        {
            sizeCompleted = true;
        }


        // Latching popFadeInEnded makes both checks above skip from now on, so later frames count
        // as complete even if alpha or scale changes.
        if (opacityCompleted && sizeCompleted && !popFadeArgs.popFadeInEnded)
        {
            popFadeArgs.popFadeInEnded = true;
        }

        if (opacityCompleted == false || sizeCompleted == false)
            return;
            
        
        // Accumulates real time, so the hold lasts showOffTime seconds whatever the frame rate.
        if (popFadeArgs.elapsedTime < popFadeArgs.showOffTime)
        {
            popFadeArgs.elapsedTime += Time.deltaTime;
        }
        else
        {
            bool opacityCompleted2 = false;
            // At colorOutSpeed 6 the alpha drops from 1 to 0 in about ten frames at 60 fps.
            if (cachedMaterial.GetColor(popFadeArgs.colorProperty).a > 0)
            {
                cachedMaterial.SetColor(popFadeArgs.colorProperty, new Color(1, 1, 1, cachedMaterial.GetColor(popFadeArgs.colorProperty).a - popFadeArgs.colorOutSpeed * Time.deltaTime));
            }
            else
            {
                opacityCompleted2 = true;
            }

            bool sizeCompleted2 = false;
            // Example: from 1× to 2.4× at ×1.1 per frame takes about ten frames.
            if (myTransform.localScale.x < Vector3.Scale(initialScale, Vector3.one * popFadeArgs.endSize).x)
            {
                myTransform.localScale = Vector3.Scale(myTransform.localScale, Vector3.one * (1 + popFadeArgs.scaleSpeed / 100));
            }
            else
            {
                sizeCompleted2 = true;
            }

            if (sizeCompleted2 && opacityCompleted2 && showOffOnEndingEffect == true)
            {   
                ShowOff();
            }
        }
    }

    /// <summary>
    /// ShowOff clears OnEffect before calling this.
    /// </summary>
    void PopFadeOff()
    {
        Clear();
    }
    #endregion

    #region Shrink
    /// <summary>
    /// Leaves the current scale as the start point.
    /// </summary>
    void InitializeShrink()
    {
        shrinkArgs.elapsedTime = 0.0f;
        shrinkArgs.shrinkEnded = false;
        OnEffect += Shrink;
    }

    /// <summary>
    /// Example: scaleSpeed 0.1 gives ×0.999 per frame. From x=1 it takes about 6,900 frames to pass
    /// 0.001, close to two minutes at 60 fps. ShowOff then runs whatever showOffOnEndingEffect is.
    /// </summary>
    void Shrink()
    {
            if (myTransform.localScale.x > 0.001f)
            {
                myTransform.localScale = Vector3.Scale(myTransform.localScale, Vector3.one * (1 - (shrinkArgs.scaleSpeed / 100)));
            }
            else
            {            
                ShowOff();
            }
    }

    void ShrinkOff()
    {
        Clear();
    }
    #endregion

    #region Pop
    /// <summary>
    /// Starts at 1% of the initial scale and records the initial x scale as the target.
    /// </summary>
    void InitializePop()
    {
        popArgs.scaleOriginal = initialScale.x;
        myTransform.localScale = Vector3.Scale(initialScale, Vector3.one * 0.01f);
        popArgs.elapsedTime = 0.0f;
        popArgs.shrinkEnded = false;
        OnEffect += Pop;
    }

    /// <summary>
    /// Example: at ×1.001 per frame, growing from 0.01 to 1 takes about 4,600 frames. The scale
    /// ends just past the target, not exactly on it.
    /// </summary>
    void Pop()
    {
        if (myTransform.localScale.x < popArgs.scaleOriginal)
        {
            myTransform.localScale = Vector3.Scale(myTransform.localScale, Vector3.one * (1 + popArgs.scaleSpeed / 100));
        }
        else
        {
            ShowOff();
        }
    }

    void PopOff()
    {
        Clear();
    }
    #endregion

    #region ShrinkPop
    /// <summary>
    /// Records the target x but does not reset the scale, so the shrink starts from the current
    /// size.
    /// </summary>
    void InitializeShrinkPop()
    {
        shrinkPopArgs.scaleOriginal = initialScale.x;
        shrinkPopArgs.elapsedTime = 0.0f;
        shrinkPopArgs.shrinkPopEnded = false;
        OnEffect += ShrinkPop;
    }

    /// <summary>
    /// Example with scaleSpeed 10 from x=1: about 66 frames at ×0.9 pass 0.001, then about 74
    /// frames at ×1.1 grow back past 1. shrinkPopEnded switches between the two phases.
    /// </summary>
    void ShrinkPop()
    {
        if (shrinkPopArgs.shrinkPopEnded == false)
        {
            if (myTransform.localScale.x > 0.001f)
            {
                myTransform.localScale = Vector3.Scale(myTransform.localScale, Vector3.one * (1 - (shrinkPopArgs.scaleSpeed / 100)));
            }
            else
            {
                shrinkPopArgs.shrinkPopEnded = true;
            }
        }
        else
        {
            if (myTransform.localScale.x < shrinkPopArgs.scaleOriginal)
            {
                myTransform.localScale = Vector3.Scale(myTransform.localScale, Vector3.one * (1 +  shrinkPopArgs.scaleSpeed / 100));
            }
            else
            {
                ShowOff();
            }
        }
    }

    void ShrinkPopOff()
    {
        Clear();
    }
    #endregion

    /// <summary>
    /// Acts only when initializeOnStart is false. OnInitialize is cleared after the run, so the
    /// next call selects the effect again, and each call runs setup once. If the effect is still
    /// running, setup adds its step to OnEffect again, so it runs twice per frame.
    /// </summary>
    public void ShowUpMethod()
    {
        if (initializeOnStart == false && OnInitialize != null)
        {
            OnInitialize();
            OnInitialize = null;
        }
        else if (initializeOnStart == false && OnInitialize == null)
        {
            SelectEffect();

            if (OnInitialize != null)
            {
                OnInitialize();
            }
            OnInitialize = null;
        }        
    }

    //Can be called from outside to initialize the effect
    public void ShowUp()
    {
        ShowUpMethod();
    }

    //Can be called from outside to initialize the effect for only once
    public void ShowUpOnly()
    {
        // The following Clear returns early once, skipping the broadcast and any destroy.
        hideOnce = true;
        ShowUpMethod();
    }

    //Can be called from outside to deactivate the effect
    public void ShowOff()
    {
        // For the move and scale effects this ends the per-frame step at once, then runs the
        // shutdown that calls Clear. Glitch instead switches to a fade-out step that calls Clear
        // later.
        switch (effect)
        {
            case Effect.GLITCH:
                OnEffect = null;
                OnEffect += GlitchOff;
                break;
            case Effect.LINEAR_EASE:
                OnEffect = null;
                LinearEaseOff();
                break;
            case Effect.SMOOTH_EASE:
                OnEffect = null;
                SmoothEaseOff();
                break;
            case Effect.INVERSE_SMOOTH_EASE:     //INVERSA
                OnEffect = null;
                InverseSmoothEaseOff();
                break;
            case Effect.ACCELERATION_EASE:
                OnEffect = null;
                AccelerationEaseOff();
                break;
            case Effect.POP_FADE:
                OnEffect = null;
                PopFadeOff();
                break;
            case Effect.SHRINK:
                OnEffect = null;
                ShrinkOff();
                break;
            case Effect.POP:
                OnEffect = null;
                PopOff();
                break;
            case Effect.SHRINK_POP:
                OnEffect = null;
                ShrinkPopOff();
                break;
        }
    }

    /// <summary>
    /// hideOnce takes priority: when it is set, this call only resets it.
    /// </summary>
    private void Clear()
    {
        if (hideOnce == true)
        {
            hideOnce = false;
            return;
        }

        // Null entries are skipped. Each method name is sent to each remaining object, so the
        // number of messages is objects × names.
        foreach (GameObject b in OnClearBehaviours)
        {            
            if(b != null)
            {
                foreach (string m in OnClearMethodsNames)
                {
                    // BroadcastMessage reaches the object and all its children.
                    // DontRequireReceiver means no error when no one has the method.
                    b.BroadcastMessage(m, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        // The object is removed at the end of the frame.
        if (destroyOnShowOff == true)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Prints the method of each entry in OnEffect's invocation list, which shows repeated
    /// subscriptions.
    /// </summary>
    private void PrintDelegates()
    {
        if (OnEffect == null)
        {
            print("There are no delegates.");
            return;
        }

        System.Delegate[] arrayDelegates = OnEffect.GetInvocationList();

        string delegatesNames = string.Empty;
        foreach (System.Delegate d in arrayDelegates)
        {
            delegatesNames += d.Method + ", ";
        }
        print("Delegates are: " + delegatesNames);
    }
}
