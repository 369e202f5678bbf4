#define DO_AVOIDANCE

using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.RVO;
using UnityEngine;
using Random = UnityEngine.Random;

[SelectionBase]
public class Unit : MonoBehaviour
{
    /// <summary>
    /// Скорость передвижения объекта
    /// </summary>
    [SerializeField]
    private float speed = 1f;

    /// <summary>
    /// Callback, вызываемый при остановке объекта
    /// </summary>
    protected Action<Unit> onStop;

    /// <summary>
    /// Callback, вызываемый при перемещении объекта
    /// </summary>
    protected Action<Unit, Vector3> onMove;

    /// <summary>
    /// Минимальное время ожидания
    /// </summary>
    public float WaitMin = 1.5f;
    /// <summary>
    /// Максимальное время ожидания
    /// </summary>
    public float WaitMax = 4.5f;

    /// <summary>
    /// Где отображать вид объекта
    /// </summary>
    public Transform appearanceNode;
    /// <summary>
    /// Префаб вида объекта
    /// </summary>
    public Transform appearancePrefab;
    /// <summary>
    /// Вид объекта
    /// </summary>
    public UnitAppearance appearance;
    public Transform bubbleNode;

    /// <summary>
    /// Объект передвигается
    /// </summary>
    public bool IsMoving { get; protected set; }
    /// <summary>
    /// Объект остановлен
    /// </summary>
    public bool IsPaused;

    /// <summary>
    /// Трансформ объекта
    /// </summary>
    public Transform Trans;

    protected RVOController RVO;
    private EntityView _view;
    /// <summary>
    /// Короутина движения объекта
    /// </summary>
    private Coroutine moveCoroutine;
    /// <summary>
    /// Короутина остановки объекта
    /// </summary>
    private Coroutine pauseRoutine;
    private bool stopCallbackRunning;

    /// <summary>
    /// Направление движения объекта
    /// </summary>
    protected Vector3 MoveVector = Vector3.zero;

    public bool UseRVO = true;

    public float Speed
    {
        get { return speed; }
        set { speed = value; }
    }

    public event Action<Unit> OnStop
    {
        add { onStop += value; }
        remove { onStop -= value; }
    }

    public event Action<Unit, Vector3> OnMove
    {
        add { onMove += value; }
        remove { onMove -= value; }
    }

    protected void SetupAppearance()
    {
        UnitAppearance.Despawn(appearance);

        appearance = appearancePrefab != null
            ? UnitAppearance.Spawn(appearanceNode, appearancePrefab)
            : GetComponent<UnitAppearance>();
    }

    protected virtual void Awake()
    {
        if (UseRVO)
        {
            RVO = GetComponent<RVOController>();
            if (RVO == null)
            {
                RVO = gameObject.AddComponent<RVOController>();
                RVO.center = Vector3.zero;
                RVO.height = 0f;
                RVO.enableRotation = false;
                RVO.mask = 0;
                RVO.maxSpeed = 3f;
                RVO.radius = 0.25f;
                RVO.lockWhenNotMoving = false;
                RVO.locked = false;
                RVO.agentTimeHorizon = 3f;
            }
        }

        if (Trans == null)
            Trans = transform;

        if (appearance == null && appearancePrefab != null)
            SetupAppearance();
    }

    protected void SetupAppearance(Transform prefab)
    {
        appearancePrefab = prefab;
        UnitAppearance.Despawn(appearance);

        if (appearancePrefab != null)
            appearance = UnitAppearance.Spawn(appearanceNode, appearancePrefab);
    }

    public static TUnit Create<TUnit>(GameObject _prefab) where TUnit : Unit
    {
        var unitGo = new GameObject();
        var appearanceGo = new GameObject("appearence");
        appearanceGo.transform.SetParent(unitGo.transform, false);
        appearanceGo.transform.localPosition = new Vector3();

        TUnit retVal = unitGo.AddComponent<TUnit>();
        retVal.appearanceNode = appearanceGo.transform;
        retVal.appearancePrefab = _prefab.transform;
        retVal.SetupAppearance();

        var bubbleNodeGo = retVal.gameObject.FindChildGameObject("bubble node");
        Transform bubbleTransform;
        if (bubbleNodeGo == null)
        {
            bubbleNodeGo = new GameObject("bubble node");
            bubbleTransform = bubbleNodeGo.transform;
            bubbleTransform.localScale = Vector3.one;
            bubbleTransform.localPosition = new Vector3(0f, 2f, 0f);
            Billboard.ApplyBillboardRotation(bubbleTransform, Camera.main, false, false, true);
        }
        else
            bubbleTransform = bubbleNodeGo.transform;

        retVal.bubbleNode = bubbleTransform;
        bubbleTransform.SetParent(unitGo.transform, false);

        retVal.enabled = false;

        return retVal;
    }

    /// <summary>
    /// Инициализация в ручном режиме 
    /// </summary>
    public void InitManual()
    {
        if (appearance != null)
            return;

        appearanceNode = transform;
        appearancePrefab = transform;

        appearance = GetComponent<UnitAppearance>() ?? gameObject.AddComponent<UnitAppearance2D>();
    }

    protected EntityView View
    {
        get { return _view ?? (_view = GetComponent<EntityView>()); }
    }

    /// <summary>
    /// Получить скорость объекта
    /// </summary>
    /// <returns></returns>
    protected virtual float GetSpeed()
    {
        return Speed;
    }

    /// <summary>
    /// Получить половину объекта по умолчанию
    /// </summary>
    /// <returns></returns>
    protected virtual float GetHalfSize()
    {
        return 0.25f;
    }

    /// <summary>
    /// Получить всех объект
    /// вокруг этого юнита
    /// </summary>
    /// <returns></returns>
    protected virtual List<Unit> GetOthers()
    {
        return null;
    }

    /// <summary>
    /// Объект передвигается
    /// </summary>
    /// <returns></returns>
    public bool IsWalking()
    {
        return moveCoroutine != null;
    }

    /// <summary>
    /// Остановка объекта
    /// </summary>
    public virtual void StopWalking()
    {
        if (moveCoroutine != null)
        {
            IsMoving = false;
            MoveStop();

            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
                moveCoroutine = null;
            }
        }
    }

    /// <summary>
    /// Остановка объекта на время _time
    /// </summary>
    /// <param name="_time"></param>
    public void Pause(float _time)
    {
        if (pauseRoutine != null)
        {
            StopCoroutine(pauseRoutine);
            pauseRoutine = null;
        }

        IsPaused = true;

        pauseRoutine = this.CallTimeout(() => { IsPaused = false; }, _time);
    }

    /// <summary>
    /// Передвижение объекта к точке
    /// </summary>
    /// <param name="_point"></param>
    /// <returns></returns>
    public virtual bool Move(Vector3 _point)
    {
        StopWalking();
        IsMoving = true;

        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(MovingRoutine(_point));

        return true;
    }

    /// <summary>
    /// Передвижение объекта к точкам поочередно
    /// </summary>
    /// <param name="_points"></param>
    /// <returns></returns>
    public virtual bool Move(params Vector3[] _points)
    {
        StopWalking();
        IsMoving = true;

        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(MovingRoutine(_points));

        return true;
    }

    /// <summary>
    /// Передвижение объекта по координатам пути
    /// </summary>
    /// <param name="_path"></param>
    /// <returns></returns>
    public virtual void Move(BezierPath _path)
    {
        StopWalking();
        IsMoving = true;

        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(MovingRoutine(_path));
    }

    /// <summary>
    /// Случайное передвижение объекта вокруг точки
    /// </summary>
    /// <param name="_center">Точка</param>
    /// <param name="_area">Радиус</param>
    public virtual void MoveAround(Vector3 _center, Vector2 _area)
    {
        StopWalking();

        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(WalkingRoutine(_center, _area));
    }

    public virtual void MoveAroundGlobal(Vector3 _center, Vector2 _area)
    {
        StopWalking();

        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(WalkingRoutineGlobal(_center, _area));
    }

    /// <summary>
    /// Случайное передвижение объекта по заранее сгенерированным точкам в зоне
    /// </summary>
    /// <param name="_area"></param>
    public virtual void MoveAroundGlobal(Area _area = null)
    {
        StopWalking();

        if (gameObject.activeSelf)
            moveCoroutine = StartCoroutine(WalkingRoutineGlobal(_area));
    }

    /// <summary>
    /// Случайное передвижение объекта по заранее сгенерированной дорожке
    /// </summary>
    /// <param name="_pathData">Дорожка</param>
    /// <param name="_firstPoint">Первая точка передвижения</param>
    public virtual void MoveAround(UnitPath _pathData, UnitPathPosition _firstPoint = null)
    {
        StopWalking();

        if (gameObject.activeSelf && isActiveAndEnabled)
        {
            moveCoroutine = StartCoroutine(_pathData != null
                ? WalkingRoutine(_firstPoint, _pathData)
                : WalkingRoutine(Trans.position, new Vector3(1f, 0f, 1f)));
        }
    }

    /// <summary>
    /// Короутина передвижения объекта по координатам пути
    /// </summary>
    /// <param name="_path"></param>
    /// <returns></returns>
    private IEnumerator MovingRoutine(BezierPath _path)
    {
        if (_path.count == 0)
        {
            StopWalking();
            yield break;
        }

        Trans.position = _path.nodes.First().position;

        bool groundedPrev = Trans.position.y < 0.1f;

        float speed = GetSpeed();
        float length = 0f;
        for (int i = 1; i < _path.count; i++)
        {
            length += Vector3.Distance(_path[i], _path[i - 1]);
        }

        float time = length / speed;

        float pos = 0f;
        float timestep = 1f / time;

        yield return null;

        Vector3[] prePath = iTween.PreparePath(_path.nodes);

        while (pos < 1f)
        {
            Vector3 pnt = iTween.Interp(prePath, pos);
            Vector3 posPrev = Trans.position;
            Trans.position = Vector3.Lerp(posPrev, pnt, 0.8f);

            bool grounded = pnt.y < 0.1f;
            if (groundedPrev != grounded)
            {
                groundedPrev = grounded;
                ClickerObjectBase.PlayPuff(Trans.position.SetY(0f), "DustSmall");
            }

            MoveStep(Trans, pnt, grounded ? speed : 0f);

            pos += Time.deltaTime * timestep * (grounded ? 1f : 2f);
            yield return null;
        }

        StopWalking();
    }

    /// <summary>
    /// Короутина передвижения объекта к точкам поочередно
    /// </summary>
    /// <param name="_path"></param>
    /// <returns></returns>
    private IEnumerator MovingRoutine(params Vector3[] _path)
    {
        if (_path.Length == 0)
        {
            StopWalking();
            yield break;
        }

        float speed = GetSpeed();
        int pnt = 0;
        yield return null;
        while (pnt < _path.Length)
        {
            IsMoving = true;
            Vector3 destination = _path[pnt];
            if (pnt == 0)
                MoveStart(destination);

            while ((Trans.position - destination).sqrMagnitude >= 0.3f && IsMoving)
            {
                if (!IsPaused)
                {
                    MoveStep(Trans, destination, speed);
                }

                yield return null;
            }

            if (++pnt < _path.Length)
                yield return new WaitForSeconds(Random.Range(WaitMin, WaitMax));

            while (IsPaused)
                yield return null;
        }

        StopWalking();
    }

    /// <summary>
    /// Короутина случайного передвижения объекта вокруг точки
    /// </summary>
    /// <param name="_center">Точка</param>
    /// <param name="_area">Зона</param>
    /// <returns></returns>
    private IEnumerator WalkingRoutine(Vector3 _center, Vector2 _area)
    {
        float speed = GetSpeed();
        while (true)
        {
            float halfYardWidth = _area.x * 0.5f;
            float halfYardHeight = _area.y * 0.5f;

            IsMoving = true;

            Vector3 destination = _center +
                                  new Vector3(Random.Range(-halfYardWidth, halfYardWidth), 0f,
                                      Random.Range(-halfYardHeight, halfYardHeight));

            MoveStart(destination);

            while ((Trans.position - destination).sqrMagnitude >= 0.3f && IsMoving)
            {
                if (!IsPaused)
                {
                    MoveStep(Trans, destination, speed);
                }

                yield return null;
            }

            MoveStop();

            yield return new WaitForSeconds(Random.Range(WaitMin, WaitMax));

            while (IsPaused)
                yield return null;
        }
    }

    private float GetRandomWaitTime()
    {
        float sinceAnim = appearance.CurrentAnimationTime();
        if (sinceAnim > 0)
        {
            float leftAnim = appearance.CurrentAnimationTimeLeft();
            return leftAnim + Mathf.Round(Mathf.Max(0f, Random.Range(WaitMin, WaitMax) - leftAnim)) * sinceAnim;
        }

        return Random.Range(WaitMin, WaitMax);
    }

    /// <summary>
    /// Короутина случайного передвижения объекта вокруг точки
    /// </summary>
    /// <param name="_center">Точка</param>
    /// <param name="_area">Зона</param>
    /// <returns></returns>
    private IEnumerator WalkingRoutineGlobal(Vector3 _center, Vector2 _area)
    {
        float speed = GetSpeed();
        float halfYardWidth = _area.x * 0.5f;
        float halfYardHeight = _area.y * 0.5f;
        while (true)
        {
            IsMoving = true;

            Vector3 destination = _center +
                                  new Vector3(Random.Range(-halfYardWidth, halfYardWidth), 0f,
                                      Random.Range(-halfYardHeight, halfYardHeight));

            MoveStart(destination);

            while ((Trans.position - destination).sqrMagnitude >= 0.3f && IsMoving)
            {
                if (!IsPaused)
                {
                    MoveStep(Trans, destination, speed);
                }

                yield return null;
            }

            MoveStop();

            yield return null;
            yield return new WaitForSeconds(GetRandomWaitTime());

            while (IsPaused)
                yield return null;
        }
    }

    /// <summary>
    /// Короутина случайного передвижения объекта по заранее сгенерированным точкам в зоне_area
    /// </summary>
    /// <param name="_area"></param>
    /// <returns></returns>
    private IEnumerator WalkingRoutineGlobal(Area _area)
    {
        float speed = GetSpeed();
        while (true)
        {
            IsMoving = true;

            Vector3 destination = MapSimple.Instance.GetVisiblePoint(_area);

            MoveStart(destination);

            while ((Trans.position - destination).sqrMagnitude >= 0.3f && IsMoving)
            {
                if (!IsPaused)
                {
                    MoveStep(Trans, destination, speed);
                }

                yield return null;
            }

            MoveStop();

            yield return null;
            yield return new WaitForSeconds(GetRandomWaitTime());

            while (IsPaused)
                yield return null;
        }
    }

    /// <summary>
    /// Проверка пустой точки
    /// </summary>
    /// <param name="_destination"></param>
    /// <returns></returns>
    protected bool CheckFree(Vector3 _destination)
    {
        return CheckFree(_destination, GetOthers(), GetHalfSize());
    }

    protected float? DoLocalAvoidance()
    {
        return DoLocalAvoidance(GetOthers(), GetHalfSize());
    }

    /// <summary>
    /// Проверка пустой точки
    /// </summary>
    /// <param name="_destination"></param>
    /// <param name="_others"></param>
    /// <returns>true, если точка занята,
    /// false, если точка пуста</returns>
    protected bool CheckFree(Vector3 _destination, List<Unit> _others, float _size)
    {
        if (_others == null || _others.Count == 0)
            return false;

        foreach (Unit unit in _others)
        {
            if (unit == null || unit.gameObject == View.gameObject)
                continue;

            if ((_destination - unit.Trans.position).magnitude < _size * 0.75f)
                return true;
        }

        return false;
    }

    protected float? DoLocalAvoidance(List<Unit> _others, float _size)
    {
        if (RVO != null)
        {
            float moveDeltaMagnitude = (RVO.velocity - RVO.DesiredVelocity).magnitude;
            if (moveDeltaMagnitude < 0.1f)
                return null;

            return -1f;
        }

        return null;
    }

    /// <summary>
    /// Короутина передвижения объекта по заранее сгенерированной дорожке
    /// </summary>
    /// <param name="_currentPoint"></param>
    /// <param name="_pathData"></param>
    private IEnumerator WalkingRoutine(UnitPathPosition _currentPoint, UnitPath _pathData)
    {
        UnitPathPosition previousPoint = null;
        Vector3 destination = Trans.position;
        if (_currentPoint == null)
        {
            _currentPoint = _pathData.GetOverlapping(Trans.position);
            if (_currentPoint == null)
            {
                _currentPoint = _pathData.GetNearest(Trans.position);
                destination = _currentPoint.GetRandomPoint(false, Trans.parent);
            }
        }
        else if (_currentPoint != _pathData.GetOverlapping(destination))
        {
            destination = _currentPoint.GetRandomPoint(false, Trans.parent);
        }

        float speed = GetSpeed();
        float size = GetHalfSize();
        List<Unit> units = GetOthers();
        while (true)
        {
            const float failTimeMax = 1f;
            float failTimeout = 0f;
            float distPrev = float.MaxValue;
            bool failed = false;
            IsMoving = true;
            MoveStart(destination);

            var dir = destination - Trans.position;
            float moveDuration = dir.magnitude / speed;
            dir = dir.normalized * speed;
            float moveTime = 0f;
            while (moveTime < moveDuration && IsMoving)
            {
                if (!IsPaused)
                {
#if DO_AVOIDANCE
                    MoveStep(Trans, Trans.position + dir, speed);
                    float? dst = DoLocalAvoidance(units, size);

                    if ((dst <= distPrev) || dst < 0f)
                        failTimeout += Time.deltaTime * 0.5f;
                    else if (failTimeout > 0f)
                        failTimeout = Mathf.Max(0f, failTimeout - Time.deltaTime);

                    distPrev = dst ?? float.MaxValue;

                    if (failTimeout >= failTimeMax)
                    {
                        failed = true;
                        break;
                    }
#endif
                    moveTime += Time.deltaTime;
                }

                yield return null;
            }

            IsMoving = false;
            MoveStop();

            float timeOffset = 0f;
            if (_currentPoint.States.Length > 0)
            {
                if (Random.value * 99f < _currentPoint.StateChance)
                {
                    var state = _currentPoint.States.GetRandom();

                    switch (state.FlipState)
                    {
                        case UnitAppearance.FlipState.Left:
                            appearance.Reverted = false;
                            break;
                        case UnitAppearance.FlipState.Right:
                            appearance.Reverted = true;
                            break;
                    }

                    if (state.AnimationName.IsDefined)
                        appearance.TriggerState(state.AnimationName.Hash);

                    timeOffset = state.DurationOffset;
                }
            }

            if (failed)
            {
                previousPoint = _currentPoint;
                _currentPoint = _pathData.GetNearest(Trans.position);
            }

            UnitPathPosition node = _pathData.GetNext(_currentPoint, previousPoint);

            yield return null;
            yield return new WaitForSeconds(_currentPoint.Wait.GetRandom());
            yield return new WaitForSeconds(appearance.CurrentAnimationTimeLeft() + timeOffset);

            while (IsPaused)
                yield return null;

            previousPoint = _currentPoint;
            _currentPoint = node;

            int fails = 0;
            while (true)
            {
                destination = _currentPoint.GetRandomPoint(false, Trans.parent);

                bool c = !CheckFree(destination, units, size);
                if (c || fails >= 5)
                    break;
                else
                    ++fails;
            }
        }
    }

    /// <summary>
    /// Начало передвижения объекта к точке
    /// </summary>
    /// <param name="_destination"></param>
    protected virtual void MoveStart(Vector3 _destination)
    {
        MoveVector = Vector3.zero;
        appearance.OnMove(_destination);
    }

    /// <summary>
    /// Передвижение объекта к точке с определенной скоростью
    /// </summary>
    /// <param name="_trans"></param>
    /// <param name="_destination"></param>
    /// <param name="_speed"></param>
    protected virtual void MoveStep(Transform _trans, Vector3 _destination, float _speed)
    {
        appearance.OnMove(_destination, _speed/GetSpeed());

        MoveVector = _destination - _trans.position;
        float mag = MoveVector.magnitude;
        if (mag > 0)
            MoveVector = MoveVector / mag;

        if (RVO == null)
        {
            _trans.position = Vector3.MoveTowards(_trans.position, _destination, Time.deltaTime * _speed);
        }
        else
        {
            RVO.locked = false;
            RVO.Move(MoveVector * Mathf.Min(0.1f + mag * 10f, _speed));
        }

        onMove.Execute(this, _destination);
    }

    protected virtual void MoveStop()
    {
        MoveVector = Vector3.zero;
        if (RVO != null)
        {
            RVO.Move(Vector3.zero);
            RVO.locked = true;
        }

        appearance.OnStop();

        if (!stopCallbackRunning)
        {
            stopCallbackRunning = true;
            try
            {
                onStop.Execute(this);
            }
            finally
            {
                stopCallbackRunning = false;
            }
        }
    }

    protected virtual void OnDisable()
    {
        IsMoving = false;

        if (RVO != null)
            RVO.Move(Vector3.zero);
    }
}
