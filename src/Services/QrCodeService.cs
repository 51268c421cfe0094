/*
 * Encodes text as a QR code at error-correction level Q and returns PNG bytes with pixelsPerModule
 * pixels per module.
 */
using QRCoder;

namespace DraviNia.Services;

/// <summary>Renders QR codes as PNG bytes.</summary>
public sealed class QrCodeService
{
    public byte[] GeneratePng(string data, int pixelsPerModule)
    {
        using var generator = new QRCodeGenerator();
        using var code = generator.CreateQrCode(data, QRCodeGenerator.ECCLevel.Q);
        return new PngByteQRCode(code).GetGraphic(pixelsPerModule);
    }
}
