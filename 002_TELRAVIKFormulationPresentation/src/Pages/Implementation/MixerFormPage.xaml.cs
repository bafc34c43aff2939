/*
 * A WPF page for one formulation lets the user spread its selected foods across up to three
 * mixers, edit mixer capacities, corrected food quantities and transfer quantities, and save or
 * discard the result. SetMainWindow wires the page into the host window, and SetFormulationn loads
 * a formulation and fills the mixer grid, the food grid, the transfer grid and the chart slots.
 * Foods are moved by clicking rows to mark them, which starts a timer that keeps a floating label
 * under the cursor; releasing the mouse over a mixer slot adds every marked food to that mixer.
 * After almost every change the page calls IMixerService to recompute the mixers, rebinds the
 * grids and charts, clears the marked foods and sets the window's IsChanged flag.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Parsers;
using TELRAVIK.Domain.Services;
using TELRAVIK.Formulation.Presentation.Handlers;
using TELRAVIK.Formulation.Presentation.Util;
using TELRAVIK.Infrastructure.Enum;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brush = System.Windows.Media.Brush;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.Forms.MessageBox;
using Timer = System.Timers.Timer;

namespace TELRAVIK.Formulation.Presentation.Pages.Implementation
{
    public partial class MixerFormPage : Page, IMixerFormPage, IWindow
    {
        private MainWindow _mainWindow;
        /// <summary>
        /// The formulation being edited; every bind method reads it, so SetFormulationn must run
        /// before any of them.
        /// </summary>
        public Domain.Models.Formulationn _formulationn;
        /// <summary>
        /// Rows shown in dg_food, built from _foodDictionary.Values; UpdateFoodProperty replaces
        /// single rows in place by index.
        /// </summary>
        private ObservableCollection<MixerFoodDTO> _foodList;
        private EventUtil _eventUtil;

        private readonly IMixerService _mixerService;

        /// <summary>
        /// Food grid filter: null shows all foods, 0 shows selected foods not yet in a mixer, and 1
        /// to 3 show the foods of the mixer with that key.
        /// </summary>
        private int? _orderFilter;

        /// <summary>
        /// Set on mouse-down and cleared on mouse-up; the timer callback reads it to decide whether
        /// to keep the drag label following the cursor.
        /// </summary>
        private bool _labelIsMoving = false;
        private TextBlock _textBlock;
        private Timer _timer;
        /// <summary>
        /// Foods marked for moving, keyed by Food.Unique() so clicking a row twice unmarks it; the
        /// value is the clicked TextBlock, whose DataContext carries the food and whose style shows
        /// the mark.
        /// </summary>
        private Dictionary<string, TextBlock> _foodListToMove;

        /// <summary>
        /// Result of IMixerService.AddFoodBlend, keyed by food Id; each entry's Index is used as
        /// that row's position in _foodList.
        /// </summary>
        private IDictionary<int, MixerFoodDTO> _foodDictionary;

        /// <summary>
        /// Hooks the page into the host window: the window's Save runs SaveCancel, a failed save
        /// redraws the charts, and the window starts out unchanged. Both data grids are also handed
        /// to EventUtil.
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            menu.SetMainWindow(mainWindow);
            _eventUtil = new EventUtil(grid_main, _mainWindow, 150, false);
            _mainWindow.Save = SaveCancel;
            _mainWindow.AfterSaveError = BindChart;
            _mainWindow.BeforeSave = BeforeSave;
            _mainWindow.IsChanged = false;
            _eventUtil.AddDataGrid(dg_food);
            _eventUtil.AddDataGrid(dg_mixer);
        }

        private void BeforeSave()
        {
        }

        /// <summary>
        /// Loads a formulation: resets the filter to show all foods, refreshes the filter icons to
        /// match, recomputes all mixers, fills the breadcrumb labels, colours the mixer title by
        /// formulation type, then rebinds the three grids and the chart slots and drops any marked
        /// foods.
        /// </summary>
        public void SetFormulationn(Domain.Models.Formulationn formulationn)
        {
            _formulationn = formulationn;
            _orderFilter = null;

            UpdateImageFilter(food_filter_0, 0);
            UpdateImageFilter(food_filter_1, 1);
            UpdateImageFilter(food_filter_2, 2);
            UpdateImageFilter(food_filter_3, 3);
            UpdateImageFilter(food_filter_4, null);

            _mixerService.UpdateAllMixer(formulationn);

            lbl_customer.Content = string.Format("{0} /", formulationn.Farm.Customer.Name);
            lbl_farm.Content = string.Format("{0} /", formulationn.Farm.Name);
            lbl_formulationn.Content = formulationn.Name;

            // Diet, Supplement and Ration each get their own colour; any other type leaves the
            // brush null, so the label gets a null foreground.
            Brush color = null;
            switch (_formulationn.GetFormulationnTypeEnum())
            {
                case FormulationnEnum.Diet:
                    color = (Brush)new BrushConverter().ConvertFromString("#FF3397BB");
                    break;
                case FormulationnEnum.Supplement:
                    color = (Brush)new BrushConverter().ConvertFromString("#FF37b551");
                    break;
                case FormulationnEnum.Ration:
                    color = (Brush)new BrushConverter().ConvertFromString("#FFfa820f");
                    break;
            }
            lbl_mixer.Foreground = color;

            BindMixerDataGrid();
            BindFoodDatagrid();
            BindMixerTransferDataGrid();
            BindChart();
            ClearFoodListToMove();
        }

        /// <summary>
        /// The drag timer is created before InitializeComponent with a 60 ms interval and AutoReset
        /// off, so it fires once per Start; SetFoodInPosition restarts it while a drag is running,
        /// giving about one label move every 60 ms.
        /// </summary>
        public MixerFormPage(IMixerService mixerService)
        {
            _mixerService = mixerService;

            _timer = new Timer()
            {
                Interval = 60
            };
            _timer.Elapsed += SetFoodInPosition;
            _timer.AutoReset = false;            

            InitializeComponent();

            // Replaces any merged dictionaries with the current language's resources so text in
            // the XAML comes from that language.
            LanguageResource.MergedDictionaries.Clear();
            LanguageResource.MergedDictionaries.Add(LanguageUtil.ResourceDictionary);

            menu.SetMenuSelect(menu.btn_customer);
            _foodListToMove = new Dictionary<string, TextBlock>();
        }

        /// <summary>
        /// Redraws the three mixer slots. With no mixers, slot 1 gets only a MixerFormControl.
        /// Otherwise each mixer's chart is rendered to a bitmap and becomes the background of the
        /// slot matching its Order, a WindowsFormsHost fills that slot to catch mouse-up, and the
        /// next slot gets a MixerFormControl. Example: with mixers of order 1 and 2, slots 1 and 2
        /// show charts and slot 3 holds the control.
        /// </summary>
        private void BindChart()
        {
            mixer_1.Background = null;
            mixer_2.Background = null;
            mixer_3.Background = null;
            mixer_2.Child = null;
            // mixer_1's child is not cleared here because both branches below always assign it,
            // either the control or a chart host.
            mixer_3.Child = null;            

            if (_formulationn.Mixer == null || _formulationn.Mixer.Count == 0)
            {
                MixerFormControl mixerFormControl = new MixerFormControl(this);
                mixer_1.Child = mixerFormControl;
                return;
            }

            // Mixers are looked up by keys 1 through Count, so this expects the dictionary keys to
            // run consecutively from 1.
            for (int i = 1; i <= _formulationn.Mixer.Count; i++)
            {
                var mixer = _formulationn.Mixer[i];

                Chart chart = new MixerChartDTO(_formulationn).GetChart(mixer.Order);

                WindowsFormsHost windowsFormsHost = new WindowsFormsHost();
                windowsFormsHost.MouseLeftButtonUp += Food_MouseLeftButtonUp;

                MemoryStream memoryStream = new MemoryStream();
                // UpdateLayout is called before reading ActualHeight and ActualWidth so the chart
                // is rendered at the slot's current size; every chart uses mixer_1's size.
                mixer_1.UpdateLayout();
                chart.Height = (int)mixer_1.ActualHeight;
                chart.Width = (int)mixer_1.ActualWidth;
                chart.SaveImage(memoryStream, ChartImageFormat.Bmp);
                memoryStream.Position = 0;

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad makes the bitmap read the whole stream at EndInit rather than later.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = memoryStream;
                bitmap.EndInit();

                var imageBrush = new ImageBrush();
                imageBrush.ImageSource = bitmap;

                MixerFormControl mixerFormControl = new MixerFormControl(this);

                // Slot 3 gets no MixerFormControl after a chart, so a third mixer is the last slot
                // offered.
                if (mixer.Order == 1)
                {
                    mixer_1.Background = imageBrush;
                    mixer_1.Child = windowsFormsHost;
                    mixer_2.Child = mixerFormControl;
                }
                else if (mixer.Order == 2)
                {
                    mixer_2.Background = imageBrush;
                    mixer_2.Child = windowsFormsHost;
                    mixer_3.Child = mixerFormControl;
                }
                else if (mixer.Order == 3)
                {
                    mixer_3.Background = imageBrush;
                    mixer_3.Child = windowsFormsHost;
                }
            }
        }

        /// <summary>
        /// Adds a mixer with the given capacity, which may be null, then refreshes charts and mixer
        /// grids. Any exception from the service is shown in the error dialog and nothing is
        /// rebound.
        /// </summary>
        public void AddMixer(double? capacity)
        {
            try
            {
                _mixerService.AddMixer(_formulationn, capacity);
                _mainWindow.IsChanged = true;
                BindChart();
                BindMixerDataGrid();
                BindMixerTransferDataGrid();
                ClearFoodListToMove();
            }
            catch (Exception ex)
            {
                IExceptionHandler handler = new ExceptionHandler(ex, _mainWindow);
                handler.ShowDialog();
            }
        }

        private void BindMixerDataGrid()
        {
            if (_formulationn.Mixer != null)
            {
                dg_mixer.ItemsSource = MixerDTOParser.Parse(_formulationn.Mixer.Values);
                return;
            }
            dg_mixer.ItemsSource = null;
        }

        /// <summary>
        /// The transfer grid and its label are shown only when the parser returns at least one
        /// transfer; with no mixers or an empty result both are hidden.
        /// </summary>
        private void BindMixerTransferDataGrid()
        {
            ICollection<MixerTransferDTO> mixerTransferDTOs = null;
            if (_formulationn.Mixer != null)
            {
                mixerTransferDTOs = MixerTransferDTOParser.Parse(_formulationn);
            }

            if (mixerTransferDTOs != null && mixerTransferDTOs.Count > 0)
            {
                dg_mixerTransfer.ItemsSource = mixerTransferDTOs;
                lbl_MixerTransfer.Visibility = Visibility.Visible;
            }
            else
            {
                dg_mixerTransfer.ItemsSource = null;
                lbl_MixerTransfer.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Rebuilds dg_food for the current filter, then passes the rows through AddFoodBlend,
        /// whose dictionary becomes both _foodDictionary and the new _foodList. A mixer filter
        /// whose key is not present yields null rows.
        /// </summary>
        public void BindFoodDatagrid()
        {
            ICollection <MixerFoodDTO> mixerFoodDtos;

            if (_orderFilter == null) // Todos os ingredientes
            {
                // The second OrderBy becomes the main sort and, since LINQ sorting is stable,
                // keeps name order within each group. Foods without a mixer use 4, so they come
                // after mixers 1 to 3; for example rows named B in mixer 2, A unassigned and C in
                // mixer 1 come out as C, B, A.
                mixerFoodDtos = MixerFoodDTOParser.Parse
                (
                    _formulationn.Food.Where(f => f.IsSelected && (f.FoodAttribute[_formulationn.GetFoodAttributeTypeEnumOfFormulationn()].Quantity > 0 || f.Mixer != null))
                    .OrderBy(f => f.ViewerName)
                    .OrderBy(f => f.Mixer != null ? f.Mixer.Order : 4)
                    .ToList(),
                    _formulationn
                );
            }
            else if (_orderFilter == 0) // Ingredientes não adicionados no misturador
            {
                mixerFoodDtos = MixerFoodDTOParser.Parse
                    (
                        _formulationn.Food.Where(f => f.IsSelected && f.FoodAttribute[_formulationn.GetFoodAttributeTypeEnumOfFormulationn()].Quantity > 0 && f.Mixer == null)
                        .OrderBy(f => f.ViewerName)
                        .ToList(),
                        _formulationn
                    );
            }
            else if (_formulationn.Mixer != null && _formulationn.Mixer.ContainsKey((int)_orderFilter))
            {
                // With && binding tighter than ||, this keeps every food of the mixer that has a
                // Mixer set, plus selected foods without one whose quantity is above zero.
                mixerFoodDtos = MixerFoodDTOParser.Parse
                    (
                        _formulationn.Mixer[(int)_orderFilter].Food.Where(f => f.IsSelected && (f.FoodAttribute[_formulationn.GetFoodAttributeTypeEnumOfFormulationn()].Quantity > 0 && f.Mixer == null) || f.Mixer != null).OrderBy(f => f.ViewerName)
                        .ToList(),
                        _formulationn
                    );
            }
            else
            {
                mixerFoodDtos = null;
            }

            _foodDictionary = _mixerService.AddFoodBlend(mixerFoodDtos, _formulationn);
            if (_foodDictionary != null)
            {
                _foodList = new ObservableCollection<MixerFoodDTO>(_foodDictionary.Values);
            }
            else
            {
                _foodList = null;
            }
            dg_food.ItemsSource = _foodList;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            BackToFormulationn();
        }

        /// <summary>
        /// Goes back to the formulation form for the same formulation id and type. Any exception
        /// there is swallowed, and the cursor is reset either way.
        /// </summary>
        private void BackToFormulationn()
        {
            try
            {
                FormUtil.SetCursor(Cursors.Wait);
                _mainWindow.SetContent<IFormulationnFormPage>().SetFormulationn(_formulationn.GetId(), _formulationn.GetFormulationnTypeEnum());
            }
            catch { }
            FormUtil.SetCursor();
        }

        /// <summary>
        /// A filter button with no Tag shows all foods; otherwise its Tag is read as the filter
        /// number. All five icons are refreshed so only the chosen one shows as selected.
        /// </summary>
        private void btn_MixerFilter_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn.Tag == null)
                _orderFilter = null;
            else
                _orderFilter = Convert.ToInt32(btn.Tag);

            UpdateImageFilter(food_filter_0, 0);
            UpdateImageFilter(food_filter_1, 1);
            UpdateImageFilter(food_filter_2, 2);
            UpdateImageFilter(food_filter_3, 3);
            UpdateImageFilter(food_filter_4, null);

            BindFoodDatagrid();
        }

        /// <summary>
        /// Toggles the icon by rewriting its source URI: when the option matches the filter,
        /// "select" becomes "selected" in the URI, otherwise "selected" goes back to "select". The
        /// Contains checks keep a matching icon from being rewritten twice, which would turn
        /// "selected" into "selecteded".
        /// </summary>
        private void UpdateImageFilter(Image image, int? option)
        {
            if (_orderFilter == option)
            {
                if (!image.Source.ToString().Contains("selected"))
                    image.Source = new BitmapImage(new Uri(image.Source.ToString().Replace("select", "selected")));
            }
            else
            {
                if (image.Source.ToString().Contains("selected"))
                    image.Source = new BitmapImage(new Uri(image.Source.ToString().Replace("selected", "select")));
            }
        }

        /// <summary>
        /// Acts only when the row's Capacity attribute is marked changed. All mixers are
        /// recomputed, then a null or zero capacity paints the row white on red, while any other
        /// value gives the normal colours; the food grid, charts and transfer grid are refreshed.
        /// </summary>
        private void UpdateMixerCapacity(object sender, RoutedEventArgs e)
        {
            var mixerDTO = (sender as FrameworkElement).DataContext as MixerDTO;
            if (mixerDTO != null)
            {
                if(mixerDTO.Mixer.MixerAttribute[MixerAttributeTypeEnum.Capacity].IsChanged)
                {
                    _mixerService.UpdateAllMixer(_formulationn, true, true);

                    if (mixerDTO.Mixer.MixerAttribute[MixerAttributeTypeEnum.Capacity].Quantity == null
                        || mixerDTO.Mixer.MixerAttribute[MixerAttributeTypeEnum.Capacity].Quantity == 0)
                    {
                        mixerDTO.Foreground = "#FFFFFFFF";
                        mixerDTO.Background = "#FFFF0000";
                    }
                    else
                    {
                        mixerDTO.Foreground = "#FF55565A";
                        mixerDTO.Background = "#FFFFFFFF";
                    }


                    mixerDTO.UpdateColor();
                    this.dg_food.Items.Refresh();
                    BindChart();
                    BindMixerTransferDataGrid();
                    ClearFoodListToMove();
                    _mainWindow.IsChanged = true;
                }
               
            }
        }

        /// <summary>
        /// Toggles the clicked food in the marked set, for rows whose CanAddMixer is true. If any
        /// food stays marked, the label lists their names, is placed at the cursor and the timer
        /// starts, so the label follows the mouse until Food_MouseUp.
        /// </summary>
        private void Food_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _textBlock = sender as TextBlock;
            MixerFoodDTO mixerFoodDTO = _textBlock.DataContext as MixerFoodDTO;

            if (mixerFoodDTO.CanAddMixer) // if is not ready only
            {
                if (_foodListToMove.ContainsKey(mixerFoodDTO.Food.Unique())) // remove
                {
                    _foodListToMove.Remove(mixerFoodDTO.Food.Unique());
                    _textBlock.Style = FindResource("ListViewTextBlock") as Style;

                }
                else
                {
                    _foodListToMove.Add(mixerFoodDTO.Food.Unique(), _textBlock);
                    _textBlock.Style = FindResource("ListViewTextBlockSelected") as Style;
                }    

                if (_foodListToMove != null && _foodListToMove.Count > 0)
                {
                    foreach (var item in _foodListToMove)
                    {
                        MixerFoodDTO food = item.Value.DataContext as MixerFoodDTO;
                        // Names are appended to whatever the label already holds; Food_MouseUp
                        // clears the content when the drag ends.
                        lbl_Food.Content += food.Food.Name + Environment.NewLine;
                    }
                    lbl_Food.Visibility = Visibility.Visible;
                    Point point = Mouse.GetPosition(grid_main);
                    // The top margin is the cursor Y minus the grid's height minus 20; for a
                    // 600-high grid and cursor Y of 400 this gives -220.
                    lbl_Food.Margin = new Thickness(point.X, point.Y - grid_main.ActualHeight - 20, 0, 0);
                    _labelIsMoving = true;
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread, so the label is moved through the Dispatcher. Restarting the
        /// timer inside the callback keeps the loop going only while _labelIsMoving is true; once
        /// mouse-up clears it, the next tick does nothing and the timer stays stopped. Exceptions
        /// inside are swallowed.
        /// </summary>
        private void SetFoodInPosition(object sender, ElapsedEventArgs e)
        {
            if (_labelIsMoving)
            {
                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        Point point = Mouse.GetPosition(grid_main);
                        lbl_Food.Margin = new Thickness(point.X, point.Y - grid_main.ActualHeight - 20, 0, 0);
                        _timer.Start();
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// Both overloads send mouse-up to Food_MouseUp, so a drag ends the same way whichever
        /// event type reports it.
        /// </summary>
        private void Food_MouseLeftButtonUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Food_MouseUp();
        }

        private void Food_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Food_MouseUp();
        }

        /// <summary>
        /// Ends a drag: hides and empties the label, then tests mixer_1, mixer_2 and mixer_3 in
        /// that order and adds all marked foods to the first slot under the cursor. Only when
        /// something was added are the moved rows given their mixer colour, the grids and charts
        /// rebound and the marks cleared. IsChanged is set even when the drop missed every slot.
        /// </summary>
        private void Food_MouseUp()
        {
            if (_labelIsMoving)
            {
                lbl_Food.Content = null;
                Point point = Mouse.GetPosition(grid_main);
                _labelIsMoving = false;                
                lbl_Food.Margin = new Thickness(point.X, point.Y - grid_main.ActualHeight, 0, 0);
                lbl_Food.Visibility = Visibility.Hidden;

                if (_foodListToMove != null && _foodListToMove.Count > 0)
                {
                    bool sucess = false;
                    try
                    {
                        if (IsOver(point, mixer_1)) // adds new ingredient to the mixer 1
                        {
                            foreach (var item in _foodListToMove)
                            {
                                MixerFoodDTO food = item.Value.DataContext as MixerFoodDTO;
                                _mixerService.AddFood(_formulationn, 1, food.Food);
                                sucess = true;
                            }
                        }
                        else if (IsOver(point, mixer_2)) // adds new ingredient to the mixer 2
                        {
                            foreach (var item in _foodListToMove)
                            {
                                MixerFoodDTO food = item.Value.DataContext as MixerFoodDTO;
                                _mixerService.AddFood(_formulationn, 2, food.Food);
                                sucess = true;
                            }
                        }
                        else if (IsOver(point, mixer_3)) // adds new ingredient to the mixer 3
                        {
                            foreach (var item in _foodListToMove)
                            {
                                MixerFoodDTO food = item.Value.DataContext as MixerFoodDTO;
                                _mixerService.AddFood(_formulationn, 3, food.Food);
                                sucess = true;
                            }
                        }

                        if (sucess)
                        {
                            foreach (var item in _foodListToMove)
                            {
                                MixerFoodDTO food = item.Value.DataContext as MixerFoodDTO;
                                food.CanDelete = true;
                                // The colour comes from casting the food's new mixer Order to
                                // MixerColorEnum, so order 1 picks the enum value 1.
                                food.MixerColor = EnumUtil.GetDescription((MixerColorEnum)food.Food.Mixer.Order);
                            }

                            BindMixerTransferDataGrid();
                            BindChart();
                            BindMixerDataGrid();
                            BindFoodDatagrid();
                            ClearFoodListToMove();
                        }
                        _mainWindow.IsChanged = true;
                    }
                    catch (Exception ex)
                    {
                        ClearFoodListToMove();
                        IExceptionHandler handler = new ExceptionHandler(ex, _mainWindow);
                        handler.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Puts every marked row back to the plain style before emptying the set; clearing only the
        /// dictionary would leave rows still looking selected.
        /// </summary>
        private void ClearFoodListToMove()
        {
            foreach (var item in _foodListToMove)
            {
                item.Value.Style = FindResource("ListViewTextBlock") as Style;
            }
            _foodListToMove.Clear();
        }

        /// <summary>
        /// Hit test in grid_main coordinates. Translating the grid origin into the border gives the
        /// border's offset with the sign flipped, and taking absolute values turns it back into the
        /// border's position. For a border at (300, 50) of size 200 by 150, a point at (350, 100)
        /// lies strictly inside and returns true; points on an edge return false.
        /// </summary>
        private bool IsOver(Point point, Border mixer)
        {
            Point mixerPoint = grid_main.TranslatePoint(new Point(0, 0), mixer);
            mixerPoint.X = mixerPoint.X < 0 ? (-1) * mixerPoint.X : mixerPoint.X;
            mixerPoint.Y = mixerPoint.Y < 0 ? (-1) * mixerPoint.Y : mixerPoint.Y;
            point.X = point.X < 0 ? (-1) * point.X : point.X;
            point.Y = point.Y < 0 ? (-1) * point.Y : point.Y;

            if (point.X > mixerPoint.X && point.X < mixer.ActualWidth + mixerPoint.X && point.Y > mixerPoint.Y && point.Y < mixer.ActualHeight + mixerPoint.Y)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the food out of its mixer, makes the row non-deletable with the no-mixer colour,
        /// and rebinds everything so the food grid reflects the current filter.
        /// </summary>
        private void DeleteFood(object sender, RoutedEventArgs e)
        {
            MixerFoodDTO mixerFoodDTO = (sender as Button).DataContext as MixerFoodDTO;

            Food food = mixerFoodDTO.Food;
            _mixerService.RemoveFood(_formulationn, food);
            mixerFoodDTO.CanDelete = false;
            mixerFoodDTO.MixerColor = EnumUtil.GetDescription(MixerColorEnum.No_Mixer);

            _mainWindow.IsChanged = true;
            BindFoodDatagrid();
            BindMixerDataGrid();
            BindChart();
            BindMixerTransferDataGrid();
            ClearFoodListToMove();
        }

        /// <summary>
        /// Runs when a corrected quantity is edited, only for editable rows whose food is in a
        /// mixer. A missing MixerAdjust is first seeded from MixerMN and written back to the text
        /// box. For a blend, each component's row and then the parent's row are rebuilt and swapped
        /// into _foodList at the Index held in _foodDictionary. The food grid is not rebound, so
        /// these swaps are what keep its rows current.
        /// </summary>
        private void UpdateFoodProperty(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            MixerFoodDTO mixerFoodDTO = textBox.DataContext as MixerFoodDTO;

            if (mixerFoodDTO != null && mixerFoodDTO.Food.Mixer != null && !mixerFoodDTO.IsReadOnly)
            {
                _mainWindow.IsChanged = true;

                // Quantidade corrigida
                if (mixerFoodDTO.Food.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust].Quantity == null)
                {
                    var quantity = mixerFoodDTO.Food.FoodAttribute[FoodAttributeTypeEnum.MixerMN].Quantity.Value;
                    FoodAttribute mixer = new FoodAttribute(quantity);
                    mixerFoodDTO.Food.UpdateFoodAttribute(FoodAttributeTypeEnum.MixerAdjust, mixer);
                    textBox.Text = mixer.QuantityText;
                }


                if (mixerFoodDTO.FoodBlend != null)
                {
                    var mixerQuantity = mixerFoodDTO.Food.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust].Quantity.Value;
                    FoodAttribute mixerQuantityFoodAttribute = new FoodAttribute(mixerQuantity);

                    var mixerFoodQuantity = mixerFoodDTO.Food.FoodAttribute[FoodAttributeTypeEnum.MixerMN].Quantity.Value;
                    FoodAttribute mixerFoodFoodAttribute = new FoodAttribute(mixerFoodQuantity);

                    foreach (var item in mixerFoodDTO.FoodBlend)
                    {
                        var vla = item.Value.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust].Quantity.Value;
                        FoodAttribute foodQuantityInMixer = new FoodAttribute(vla);

                        // Each blend component is rescaled in proportion to its parent's corrected
                        // quantity. For example, a parent MixerMN of 200 corrected to 250
                        // moves a component with MixerMN 40 to 50.
                        var x = new FoodAttribute(item.Value.FoodAttribute[FoodAttributeTypeEnum.MixerMN].Quantity.Value).Quantity * mixerQuantityFoodAttribute.Quantity / mixerFoodFoodAttribute.Quantity;
                        foodQuantityInMixer.Quantity = x;

                        item.Value.UpdateFoodAttribute(FoodAttributeTypeEnum.MixerAdjust, new FoodAttribute(x.Value));

                        int index = _foodDictionary[item.Value.Id].Index;
                        _foodList.RemoveAt(index);
                        MixerFoodDTO mixerFoodParsed = MixerFoodDTOParser.Parse(item.Value, _formulationn);
                        // Component rows are rebuilt as read-only and cannot be deleted or moved,
                        // so they only change through their parent.
                        mixerFoodParsed.CanDelete = false;
                        mixerFoodParsed.CanAddMixer = false;
                        mixerFoodParsed.IsReadOnly = true;
                        _foodList.Insert(index, mixerFoodParsed);
                    }

                    mixerFoodDTO.Food.Mixer.UpdateValues();

                    int indexFood = _foodDictionary[mixerFoodDTO.Food.Id].Index;
                    _foodList.RemoveAt(indexFood);
                    var parse = MixerFoodDTOParser.Parse(mixerFoodDTO.Food, _formulationn);
                    // The parent row stays editable and keeps its blend list, so a later edit
                    // rescales the components again.
                    parse.IsReadOnly = false;
                    parse.FoodBlend = mixerFoodDTO.FoodBlend;
                    _foodList.Insert(indexFood, parse);
                }
                else
                {
                    mixerFoodDTO.Food.Mixer.UpdateValues();
                }
                _mixerService.UpdateAllMixer(_formulationn);
                BindChart();
                BindMixerDataGrid();
                BindMixerTransferDataGrid();
                ClearFoodListToMove();
            }
        }

        /// <summary>
        /// Runs when a transfer quantity is edited. If the source mixer has no QuantityInNextMixer
        /// yet, it is seeded from the target mixer's QuantityOfBeforeMixer; the target is then
        /// recomputed, all mixers updated and the grids and charts rebound.
        /// </summary>
        private void UpdateMixerPropery(object sender, RoutedEventArgs e)
        {
            MixerTransferDTO mixerTransferDTO = (sender as TextBox).DataContext as MixerTransferDTO;
            if (mixerTransferDTO != null)
            {
                if (mixerTransferDTO.MixerFrom.MixerAttribute[MixerAttributeTypeEnum.QuantityInNextMixer].Quantity == null)
                {
                    var quantity = mixerTransferDTO.MixerTo.QuantityOfBeforeMixer(mixerTransferDTO.MixerFrom);
                    MixerAttribute mixerAttribute = new MixerAttribute(quantity);
                    mixerTransferDTO.MixerFrom.UpdateMixerAttribute(MixerAttributeTypeEnum.QuantityInNextMixer, mixerAttribute);
                }
                _mainWindow.IsChanged = true;
                mixerTransferDTO.MixerTo.UpdateValues();
                _mixerService.UpdateAllMixer(_formulationn);
                BindMixerTransferDataGrid();
                BindChart();
                BindMixerDataGrid();
                ClearFoodListToMove();
            }
        }

        /// <summary>
        /// Saves with the flag set to true, marks the window unchanged and returns to the
        /// formulation form; an error is shown and the page stays open. The cursor is reset in
        /// every case.
        /// </summary>
        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            // Salva os dados e volta pra formulação
            try
            {
                FormUtil.SetCursor(Cursors.Wait);
                _mixerService.Save(_formulationn, true);
                _mainWindow.IsChanged = false;
                BackToFormulationn();
            }
            catch (Exception ex)
            {
                IExceptionHandler handler = new ExceptionHandler(ex, _mainWindow);
                handler.ShowDialog();
            }
            finally
            {
                FormUtil.SetCursor();
            }
        }

        /// <summary>
        /// Saves with the flag set to false. It has no error handling, so a failed save leaves the
        /// wait cursor and IsChanged as they were and the exception reaches the caller;
        /// btn_saveCancel_Click catches it and resets the cursor.
        /// </summary>
        private void SaveCancel()
        {
            FormUtil.SetCursor(Cursors.Wait);
            _mixerService.Save(_formulationn, false);
            _mainWindow.IsChanged = false;
            FormUtil.SetCursor();
        }

        private void btn_saveCancel_Click(object sender, RoutedEventArgs e)
        {
            FormUtil.SetCursor(Cursors.Wait);
            try
            {
                SaveCancel();
                BackToFormulationn();
            }
            catch (Exception ex)
            {
                IExceptionHandler handler = new ExceptionHandler(ex, _mainWindow);
                handler.ShowDialog();
            }
            FormUtil.SetCursor();
        }

        /// <summary>
        /// Deletes the row's mixer through the service, then rebinds the food grid as well, since
        /// foods that were in that mixer change group.
        /// </summary>
        private void DeleteMixer(object sender, RoutedEventArgs e)
        {
            MixerDTO mixerDTO = (sender as Button).DataContext as MixerDTO;
            _mixerService.DeleteMixer(mixerDTO.Mixer);

            _mainWindow.IsChanged = true;

            BindChart();
            BindFoodDatagrid();
            BindMixerDataGrid();
            BindMixerTransferDataGrid();
            ClearFoodListToMove();
        }

        /// <summary>
        /// Enter moves focus to the next element, except in text boxes that accept returns, where
        /// it stays a new line.
        /// </summary>
        public void DataGridTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !((TextBox)sender).AcceptsReturn)
                PageUtil.MoveToNextUIElement(e);
        }

        public void CloseDialog() 
        {
        }

    }
}
