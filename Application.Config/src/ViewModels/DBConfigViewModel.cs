/*
 * Dialog view model with no state or behavior beyond its base class.
 */
using Cores.Ioc;

namespace Application.Config.ViewModels;
public class DBConfigViewModel:DialogViewModelBase
{
    public DBConfigViewModel()
    {
        
    }


}
