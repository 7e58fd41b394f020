/*
 * Groups a project's ingredient entries and tray ignore settings with a name, an integer enabled
 * value, a tray layer count and five command slots. Scalar setters skip unchanged values and
 * otherwise store the value and notify with the property's name. The two collections start as
 * empty lists, so readers see an empty list rather than null until a caller replaces them, or
 * assigns null explicitly.
 */
using Application.Share.Models;
using System.Collections.Generic;
using System.Windows.Input;

namespace Application.Config.Models
{
    public class IngredientCatelogModel:BaseModel
    {

        /// <summary>
        /// Initialised here so that Ingredients and IngredientIgnores are non-null on a fresh
        /// instance.
        /// </summary>
        private List<IngredientModel> _ingredients = new List<IngredientModel>();
        private List<IngredientIgnoreModel> _ingredientIgnores = new List<IngredientIgnoreModel>();
        private int _projectId;

        public int ProjectId
        {
            get => _projectId;
            set
            {
                if (_projectId == value) return;
                _projectId = value;
                OnPropertyChanged(nameof(ProjectId));
            }
        }
        private string _ingredientName;

        public string IngredientName
        {
            get => _ingredientName;
            set
            {
                // Ordinal, case-sensitive and null-aware comparison: null to "" counts as a change
                // and notifies.
                if (string.Equals(_ingredientName, value)) return;
                _ingredientName = value;
                OnPropertyChanged(nameof(IngredientName));
            }
        }
        /// <summary>
        /// An int rather than a bool: any integer is stored and compared as given, so 1 to 2
        /// notifies just as 0 to 1 does, and nothing here maps it to true or false.
        /// </summary>
        private int _isEnabled;

        public int IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
        private int _trayLayers;

        public int TrayLayers
        {
            get => _trayLayers;
            set
            {
                // No range check: zero or negative layer counts are stored and notified like any
                // other value.
                if (_trayLayers == value ) return;
                _trayLayers = value;
                OnPropertyChanged(nameof(TrayLayers));
            }
        }

        public List<IngredientModel> Ingredients
        {
            get => _ingredients;
            set
            {
                // List equality is by reference, so only assigning a different list instance
                // notifies; calling Add or Remove on the existing list changes its contents with
                // no PropertyChanged raised for Ingredients, and the same holds for
                // IngredientIgnores.
                if(Equals(_ingredients, value)) return;
                _ingredients = value;
                OnPropertyChanged(nameof(Ingredients));
            }
        }

        public List<IngredientIgnoreModel> IngredientIgnores
        {
            get => _ingredientIgnores;
            set
            {
                if (Equals(_ingredientIgnores, value)) return;
                _ingredientIgnores = value;
                OnPropertyChanged(nameof(IngredientIgnores));
            }
        }

        /// <summary>
        /// Command slots are filled from outside; each setter notifies only when a different
        /// instance is assigned, the same rule used for the other four commands.
        /// </summary>
        private ICommand _enabledCommand;

        public ICommand EnabledCommand
        {
            get => _enabledCommand;
            set
            {
                if (Equals(_enabledCommand, value)) return;
                _enabledCommand = value;
                OnPropertyChanged(nameof(EnabledCommand));
            }
        }

        private ICommand _viewCommand;

        public ICommand ViewCommand
        {
            get => _viewCommand;
            set
            {
                if (Equals(_viewCommand, value)) return;
                _viewCommand = value;
                OnPropertyChanged(nameof(ViewCommand));
            }
        }
        
        private ICommand _editCommand;

        public ICommand EditCommand
        {
            get => _editCommand;
            set
            {
                if (Equals(_editCommand, value)) return;
                _editCommand = value;
                OnPropertyChanged(nameof(EditCommand));
            }
        }

        private ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get => _deleteCommand;
            set
            {
                if (Equals(_deleteCommand, value)) return;
                _deleteCommand = value;
                OnPropertyChanged(nameof(DeleteCommand));
            }
        }

        private ICommand _ignoreCommand;

        public ICommand IgnoreCommand
        {
            get => _ignoreCommand;
            set
            {
                if (Equals(_ignoreCommand, value)) return;
                _ignoreCommand = value;
                OnPropertyChanged(nameof(IgnoreCommand));
            }
        }
    }
}
