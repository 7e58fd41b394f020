/*
 * A bindable row model for one flow-line position. Each setter returns early when the new value
 * equals the current one and raises a change notification only on a real change, so bound views
 * are not refreshed for no-op assignments. Its three command slots are only stored and announced
 * here; the object that creates the row fills them.
 */
using Application.Share.Models;
using System.Windows.Input;

namespace Application.Config.Models;

public class FlowLinePositionModel : BaseModel
{
    private long _projectConfigId;

    public long ProjectConfigId
    {
        get => _projectConfigId;
        set
        {
            if (_projectConfigId == value) return;
            _projectConfigId = value;
            OnPropertyChanged(nameof(ProjectConfigId));
        }
    }

    private int _index;

    public int Index
    {
        get => _index;
        set
        {
            if (_index == value) return;
            _index = value; OnPropertyChanged(nameof(Index));
        }
    }

    private string _name;

    public string Name
    {
        get => _name;
        set
        {
            // The comparison is ordinal and case-sensitive, so changing "a" to "A" raises a
            // notification, while assigning null over null returns early.
            if (string.Equals(_name, value, StringComparison.Ordinal))
                return;
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    private string _virtualAddr;

    public string VirtualAddr
    {
        get => _virtualAddr;
        set
        {
            if (string.Equals(_virtualAddr, value, StringComparison.Ordinal))
                return;
            _virtualAddr = value;
            OnPropertyChanged(nameof(VirtualAddr));
        }
    }

    /// <summary>
    /// Nothing in this class assigns the commands, so each stays null until the owner sets it.
    /// </summary>
    private ICommand _updateCommand;

    public ICommand UpdateCommand
    {
        get => _updateCommand;
        set
        {
            // Static object.Equals tolerates null on either side and uses the command's own
            // Equals, which is reference equality unless the command type overrides it.
            if (Equals(_updateCommand, value))
                return;
            _updateCommand = value;
            OnPropertyChanged(nameof(UpdateCommand));
        }
    }

    private ICommand _copyCommand;

    public ICommand CopyCommand
    {
        get => _copyCommand;
        set
        {
            if (Equals(_copyCommand, value))
                return;
            _copyCommand = value;
            OnPropertyChanged(nameof(CopyCommand));
        }
    }

    private ICommand _deleteCommand;

    public ICommand DeleteCommand
    {
        get => _deleteCommand;
        set
        {
            if (Equals(_deleteCommand, value))
                return;
            _deleteCommand = value;
            OnPropertyChanged(nameof(DeleteCommand));
        }
    }
}
