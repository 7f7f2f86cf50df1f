/*
 * Serves as a base for steps that keep a ResponseDto describing their latest outcome and pause
 * before or after their work. The timing setters, AddParam and AddParams build a quoted,
 * comma-separated Params text unless SupressLog is set. Init, Error and Warning replace the
 * response and wait SleepBefore milliseconds. SuccessExtraction stores extracted data and waits
 * SleepAfter milliseconds.
 */
using HttpBackwardCompatibility.Dtos;

namespace RPA.Core;
public abstract class Component
{ 
    private int _timeout;
    private int _sleepAfter;
    public int _sleepBefore;
        
    protected string Params { get; set; }

    public string Name { get; set; }
    public string Label { get; set; }
    public bool SupressLog { get; set; }

    /// <summary>
    /// An unset or non-positive timeout reads back as 30, so assigning 0 or a negative value
    /// restores the default while still being appended to Params.
    /// </summary>
    public int Timeout
    {
        get
        {
            if (_timeout > 0)
                return _timeout;

            return 30;
        }
        set { _timeout = value; AddParam(value);}
    }

    public int SleepAfter
    {
        get => _sleepAfter;
        set { _sleepAfter = value; AddParam(value);}
    }

    public int SleepBefore {
        get => _sleepBefore;
        set { _sleepBefore = value; AddParam(value);}
    }

    protected ResponseDto response;

    public Component() {}
        
    /// <summary>
    /// Starting from null, AddParam(5) then AddParam(10) leaves Params as '5', '10'; nothing is
    /// recorded while SupressLog is true, and values added before it was switched on stay.
    /// </summary>
    public void AddParam(object value)
    {
        if (!SupressLog)
            Params += Params == null ? $"'{value}'" : $", '{value}'";
    }

    public void AddParams(params object[] values)
    {
        if (!SupressLog)
        {
            foreach (var value in values)
            {
                Params += Params == null ? $"'{value}'" : $", '{value}'";    
            }
        }
    }
        
    public void Init(string name = null, bool visibleParams = true)
    {
        response = new ResponseDto();
        Thread.Sleep(SleepBefore);
    }
    
    public void Init(string name = null, params object[] inputParameters)
    {
        response = new ResponseDto();
        Thread.Sleep(SleepBefore);
    }

    /// <summary>
    /// Errors use code RPA002 and warnings use RPA500, each carrying the exception message.
    /// </summary>
    public void Error(Exception ex)
    {
        response = new ResponseDto("RPA002", ex.Message);
        Thread.Sleep(SleepBefore);
    }

    public void Warning(Exception ex)
    {        
        response = new ResponseDto("RPA500", ex.Message);
        Thread.Sleep(SleepBefore);
    }

    public void Warning(ResponseDto response)
    {        
        this.response = response;
        Thread.Sleep(SleepBefore);
    }

    public void Error(ResponseDto response)
    {
        this.response = response;
        Thread.Sleep(SleepBefore);
    }
    
    /// <summary>
    /// With SupressLog set the response is not replaced, so it keeps whatever Init or an earlier
    /// call stored; the SleepAfter pause happens either way.
    /// </summary>
    public void SuccessExtraction(object data) 
    { 
        if (!SupressLog)
            this.response = new ResponseDto { data = data };
        
        Thread.Sleep(SleepAfter);
    }
}
