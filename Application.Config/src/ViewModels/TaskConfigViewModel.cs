/*
 * An empty dialog view model whose behaviour all comes from DialogViewModelBase.
 */
using Cores;
using Cores.Ioc;

namespace Application.Config.ViewModels;

public class TaskConfigViewModel : DialogViewModelBase
{
}
