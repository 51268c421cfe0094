/*
 * Generates a QR code image for a given data string on demand and lets the user save the same PNG
 * bytes to a chosen file. LoadAsync produces the PNG on a thread-pool thread, keeps the bytes in
 * _pngBytes and converts them into the bound BitmapImage. SaveAsync reuses those bytes, generating
 * them first if needed, and writes them to the path returned by the file picker. Loading and
 * saving each have a flag that drives its command and, for saving, the button label.
 */
using Microsoft.UI.Xaml.Media.Imaging;
using DraviNia.Services;
using DraviNia.Utilities;

namespace DraviNia.ViewModels;

public sealed class QrCodeViewModel : ObservableObject
{
    private readonly QrCodeService _qrCodeService;
    private readonly FilePickerService _filePicker;
    private readonly string _qrData;
    private readonly string _fileName;
    /// <summary>
    /// Bytes from the last successful generation; SaveAsync writes these directly instead of
    /// re-encoding the displayed image.
    /// </summary>
    private byte[]? _pngBytes;
    private BitmapImage? _qrImage;
    private bool _isLoading;
    private bool _isSaving;
    private bool _hasError;
    private string _status = "";

    public QrCodeViewModel(
        QrCodeService qrCodeService,
        FilePickerService filePicker,
        string title,
        string qrData,
        string fileName,
        string displayName,
        string description)
    {
        _qrCodeService = qrCodeService;
        _filePicker = filePicker;
        Title = title;
        _qrData = qrData;
        _fileName = fileName;
        DisplayName = displayName ?? "";
        Description = description;
        LoadCommand = new AsyncRelayCommand(LoadAsync, () => !IsLoading);
        // Saving stays disabled until an image exists, which is why QrImage's setter re-queries
        // this command.
        SaveCommand = new AsyncRelayCommand(SaveAsync, () => QrImage is not null && !IsSaving);
    }

    public string Title { get; }

    public string DisplayName { get; }

    public string Description { get; }

    public bool HasDisplayName => !string.IsNullOrWhiteSpace(DisplayName);

    public BitmapImage? QrImage
    {
        get => _qrImage;
        private set
        {
            if (SetProperty(ref _qrImage, value))
            {
                SaveCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string Status
    {
        get => _status;
        private set
        {
            if (SetProperty(ref _status, value))
            {
                OnPropertyChanged(nameof(HasStatus));
            }
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        private set
        {
            if (SetProperty(ref _isLoading, value))
            {
                LoadCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsSaving
    {
        get => _isSaving;
        private set
        {
            if (SetProperty(ref _isSaving, value))
            {
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(SaveLabel));
            }
        }
    }

    public bool HasError
    {
        get => _hasError;
        private set => SetProperty(ref _hasError, value);
    }

    public bool HasStatus => !string.IsNullOrWhiteSpace(Status);

    public string SaveLabel => IsSaving ? "保存中..." : "保存二维码";

    public AsyncRelayCommand LoadCommand { get; }

    public AsyncRelayCommand SaveCommand { get; }

    public async Task LoadAsync()
    {
        // Once an image exists, later calls return at once, so a successfully generated code is
        // never regenerated by this instance.
        if (QrImage is not null)
        {
            return;
        }

        try
        {
            IsLoading = true;
            HasError = false;
            Status = "正在生成二维码...";
            // Generation runs through Task.Run so the UI thread is not blocked while the PNG is
            // built.
            _pngBytes = await Task.Run(() => _qrCodeService.GeneratePng(_qrData, 12));
            QrImage = await ImageDataUrl.ToBitmapImageAsync(_pngBytes);
            Status = "";
        }
        catch (Exception ex)
        {
            HasError = true;
            Status = $"二维码生成失败：{ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task SaveAsync()
    {
        if (_pngBytes is null)
        {
            await LoadAsync();
        }

        // Still null means generation failed; LoadAsync has already put the error into Status, so
        // nothing more is reported here.
        if (_pngBytes is null)
        {
            return;
        }

        try
        {
            IsSaving = true;
            var path = await _filePicker.PickSavePngFilePathAsync(_fileName);
            if (string.IsNullOrWhiteSpace(path))
            {
                // A blank path means the picker was dismissed; the finally block still clears
                // IsSaving and the status is left as it was.
                return;
            }

            await File.WriteAllBytesAsync(path, _pngBytes);
            HasError = false;
            Status = $"已保存：{path}";
        }
        catch (Exception ex)
        {
            HasError = true;
            Status = $"保存失败：{ex.Message}";
        }
        finally
        {
            IsSaving = false;
        }
    }
}
