-- The QUADARIO.Security database: a table per entity, a column per mapped property, the
-- full-text indexes that CONTAINS and FREETEXT search, and the rows that the code names.

CREATE TABLE [NguoiDung] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_NguoiDung PRIMARY KEY,
    [DonViId] INT,
    [TenDangNhap] NVARCHAR(255),
    [MatKhau] NVARCHAR(255),
    [Photo] NVARCHAR(255),
    [HoVaTenDem] NVARCHAR(255),
    [HocHamHocViVietTat] NVARCHAR(255),
    [SoDT] NVARCHAR(255),
    [Ten] NVARCHAR(255),
    [NDD_Ten] NVARCHAR(255),
    [Email] NVARCHAR(255),
    [NgaySinh] DATETIME,
    [NDD_NgaySinh] DATETIME,
    [NguoiQuanLyId] INT,
    [KhongChoDangNhap] BIT,
    [KhongChoDoiMatKhau] BIT,
    [DoiMatKhauKhiDangNhapLanDau] BIT,
    [MatKhauKhongHetHan] BIT,
    [NgayDangNhapCuoiCung] DATETIME,
    [DangNhapLanDau] BIT,
    [DangOnline] BIT,
    [GioiTinh] BIT,
    [NDD_GioiTinh] BIT,
    [SoCMND] NVARCHAR(255),
    [NgayCapCMND] DATETIME,
    [NoiCapCMND] NVARCHAR(255),
    [QuocTich] NVARCHAR(255),
    [NDD_QuocTich] NVARCHAR(255),
    [TinhThanh] INT,
    [NDD_TinhThanh] INT,
    [QuanHuyen] INT,
    [NDD_QuanHuyen] INT,
    [PhuongXa] INT,
    [NDD_PhuongXa] INT,
    [DiaChi] NVARCHAR(255),
    [NDD_DiaChi] NVARCHAR(255),
    [NguyenQuan] NVARCHAR(255),
    [SoDKKD] NVARCHAR(255),
    [SoQuyetDinhThanhLap] NVARCHAR(255),
    [NgayCapQuyetDinh] DATETIME,
    [MaSoThue] NVARCHAR(255),
    [SoFax] NVARCHAR(255),
    [Website] NVARCHAR(255),
    [DaXoa] BIT,
    [Loai] NVARCHAR(255),
    [NgayDangKy] DATETIME,
    [HRMOid] UNIQUEIDENTIFIER,
    [TenDayDu] NVARCHAR(255),
    [IsToChuc] BIT,
    [MaNguoiDung] NVARCHAR(255),
    [GhiChu] NVARCHAR(MAX),
    [SoCCCD] NVARCHAR(255),
    [IsRegisSinged] BIT,
    [NgayDangKyNoiBo] DATETIME,
    [IsRegisSignRep] BIT,
    [IsSignedPublic] BIT,
    [MaSinhVien] NVARCHAR(50),
    [CreatedOn] DATETIME DEFAULT CURRENT_TIMESTAMP
);
CREATE TABLE [LichSuNguoiDung] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_LichSuNguoiDung PRIMARY KEY,
    [NguoiDungId] INT,
    [DonViId] INT,
    [TenDangNhap] NVARCHAR(255),
    [MatKhau] NVARCHAR(255),
    [Photo] NVARCHAR(255),
    [HoVaTenDem] NVARCHAR(255),
    [HocHamHocViVietTat] NVARCHAR(255),
    [SoDT] NVARCHAR(255),
    [Ten] NVARCHAR(255),
    [NDD_Ten] NVARCHAR(255),
    [Email] NVARCHAR(255),
    [NgaySinh] DATETIME,
    [NDD_NgaySinh] DATETIME,
    [NguoiQuanLyId] INT,
    [KhongChoDangNhap] BIT,
    [KhongChoDoiMatKhau] BIT,
    [DoiMatKhauKhiDangNhapLanDau] BIT,
    [MatKhauKhongHetHan] BIT,
    [NgayDangNhapCuoiCung] DATETIME,
    [DangNhapLanDau] BIT,
    [DangOnline] BIT,
    [GioiTinh] BIT,
    [NDD_GioiTinh] BIT,
    [SoCMND] NVARCHAR(255),
    [NgayCapCMND] DATETIME,
    [NoiCapCMND] NVARCHAR(255),
    [QuocTich] NVARCHAR(255),
    [NDD_QuocTich] NVARCHAR(255),
    [TinhThanh] INT,
    [NDD_TinhThanh] INT,
    [QuanHuyen] INT,
    [NDD_QuanHuyen] INT,
    [PhuongXa] INT,
    [NDD_PhuongXa] INT,
    [DiaChi] NVARCHAR(255),
    [NDD_DiaChi] NVARCHAR(255),
    [NguyenQuan] NVARCHAR(255),
    [SoDKKD] NVARCHAR(255),
    [SoQuyetDinhThanhLap] NVARCHAR(255),
    [NgayCapQuyetDinh] DATETIME,
    [MaSoThue] NVARCHAR(255),
    [SoFax] NVARCHAR(255),
    [Website] NVARCHAR(255),
    [DaXoa] BIT,
    [Loai] NVARCHAR(255),
    [NgayDangKy] DATETIME,
    [HRMOid] UNIQUEIDENTIFIER,
    [TenDayDu] NVARCHAR(255),
    [IsToChuc] BIT,
    [ThucHien] NVARCHAR(255),
    [SoCCCD] NVARCHAR(255)
);
CREATE TABLE [PhongBan] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_PhongBan PRIMARY KEY,
    [Ten] NVARCHAR(255),
    [MaPhongBan] NVARCHAR(255),
    [ThuTu] INT,
    [DiaChi] NVARCHAR(255),
    [SoDT] NVARCHAR(255),
    [Email] NVARCHAR(255),
    [Photo] NVARCHAR(255),
    [PhongBanParentId] INT,
    [PhongBanTheoNhomParentId] INT,
    [Loai] NVARCHAR(255),
    [ThuocDonViId] INT,
    [CapTiepNhan] INT,
    [SoDTCanBo] NVARCHAR(255),
    [SoDTDDCoQuan] NVARCHAR(255),
    [EmailCanBo] NVARCHAR(255),
    [EmailNguoiDungDauCQ] NVARCHAR(255),
    [EmailCCHC1] NVARCHAR(255),
    [EmailCCHC2] NVARCHAR(255),
    [TenDonViSMS] NVARCHAR(255),
    [MaBuuDien] NVARCHAR(255),
    [IsNhanHSLienThong] BIT,
    [HRMOid] UNIQUEIDENTIFIER,
    [HRMChaOid] UNIQUEIDENTIFIER,
    [IsNotUse] BIT,
    [IsDelete] BIT
);
CREATE TABLE [NhanVien] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_NhanVien PRIMARY KEY,
    [NguoiDungId] INT,
    [PhongBanId] INT,
    [ChucVuId] INT,
    [ChucVuText] NVARCHAR(255),
    [ThuocDonViId] INT,
    [LoaiChucVu] NVARCHAR(255),
    [ThuTu] INT,
    [HRMHoSoOid] UNIQUEIDENTIFIER,
    [HRMBoPhanOid] UNIQUEIDENTIFIER,
    [HRMChucVuOid] UNIQUEIDENTIFIER,
    [IsDelete] BIT,
    [NguoiDaiDienPB] BIT
);
CREATE TABLE [ChucVu] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_ChucVu PRIMARY KEY,
    [Ten] NVARCHAR(255),
    [ThuocDonViId] INT,
    [HRMOid] UNIQUEIDENTIFIER
);
CREATE TABLE [DonViHanhChinh] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_DonViHanhChinh PRIMARY KEY,
    [Ten] NVARCHAR(255),
    [ThuTu] INT,
    [ChaId] INT,
    [Cap] NVARCHAR(255),
    [MaQuyDinh] NVARCHAR(255)
);
CREATE TABLE [NhomLamViec] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_NhomLamViec PRIMARY KEY,
    [Ten] NVARCHAR(255),
    [ThuocDonViId] INT,
    [AppId] INT,
    [IsSystem] BIT NOT NULL DEFAULT 0
);
CREATE TABLE [NguoiDungThamGiaNhom] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_NguoiDungThamGiaNhom PRIMARY KEY,
    [NguoiDungId] INT,
    [NhomLamViecId] INT
);
CREATE TABLE [NhomQuyen] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_NhomQuyen PRIMARY KEY,
    [Ten] NVARCHAR(255),
    [MoTa] NVARCHAR(MAX),
    [IsSystem] BIT NOT NULL DEFAULT 0,
    [ThuocDonViId] INT,
    [AppId] INT
);
CREATE TABLE [NguoiDungThuocNhomQuyen] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_NguoiDungThuocNhomQuyen PRIMARY KEY,
    [NguoiDungId] INT,
    [NhomQuyenId] INT
);
CREATE TABLE [PhanQuyen] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_PhanQuyen PRIMARY KEY,
    [DoiTuongSuDungId] INT,
    [TenDoiTuongSuDung] NVARCHAR(255),
    [LoaiDoiTuongSuDung] NVARCHAR(255),
    [DoiTuongDuocPhanQuyenId] NVARCHAR(255),
    [ChucNangId] INT,
    [TenChucNang] NVARCHAR(255),
    [ControllerName] NVARCHAR(255),
    [ActionName] NVARCHAR(255),
    [ChoPhep] BIT
);
CREATE TABLE [DoiTuongDuocPhanQuyen] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_DoiTuongDuocPhanQuyen PRIMARY KEY,
    [Ten] NVARCHAR(255),
    [IdTuCap] NVARCHAR(255),
    [MoTa] NVARCHAR(MAX)
);
CREATE TABLE [ChucNang] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_ChucNang PRIMARY KEY,
    [Ten] NVARCHAR(255),
    [ControllerName] NVARCHAR(255),
    [ActionName] NVARCHAR(255),
    [MoTa] NVARCHAR(MAX),
    [DoiTuongDuocPhanQuyenId] NVARCHAR(255)
);
CREATE TABLE [Menu] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_Menu PRIMARY KEY,
    [Ten] NVARCHAR(255),
    [DuongDan] NVARCHAR(255),
    [An] BIT,
    [MenuChaId] INT,
    [ThuTu] INT,
    [TenIcon] NVARCHAR(255),
    [Href] NVARCHAR(255)
);
CREATE TABLE [PhanMem] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_PhanMem PRIMARY KEY,
    [Ten] NVARCHAR(255),
    [Loai] NVARCHAR(255),
    [MoTa] NVARCHAR(MAX),
    [ParentId] INT,
    [AppId] INT
);
CREATE TABLE [DonViPhanMem] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_DonViPhanMem PRIMARY KEY,
    [DonViId] INT,
    [AppId] INT
);
CREATE TABLE [NgonNgu] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_NgonNgu PRIMARY KEY,
    [Ten] NVARCHAR(255),
    [KyHieu] NVARCHAR(255),
    [KichHoat] BIT NOT NULL DEFAULT 0,
    [CreatedOn] DATETIME
);
CREATE TABLE [BanDich] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_BanDich PRIMARY KEY,
    [TuKhoa] NVARCHAR(255),
    [Dich] NVARCHAR(MAX),
    [MoTa] NVARCHAR(MAX),
    [NgonNguId] INT,
    [CreatedOn] DATETIME
);
CREATE TABLE [Log] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_Log PRIMARY KEY,
    [UserId] INT,
    [Action] NVARCHAR(255),
    [PathAndQuery] NVARCHAR(MAX),
    [Type] NVARCHAR(255),
    [DateTime] DATETIME,
    [Message] NVARCHAR(MAX),
    [ObjectOld] NVARCHAR(MAX),
    [ObjectNew] NVARCHAR(MAX),
    [Href] NVARCHAR(255)
);
CREATE TABLE [DanhSachNgayNghi] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_DanhSachNgayNghi PRIMARY KEY
);
CREATE TABLE [CauHinhChung] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_CauHinhChung PRIMARY KEY
);
CREATE TABLE [ConfigRouteLink] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_ConfigRouteLink PRIMARY KEY
);
CREATE TABLE [Error] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_Error PRIMARY KEY
);
CREATE TABLE [Client] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_Client PRIMARY KEY
);
CREATE TABLE [RefreshToken] (
    [Id] INT IDENTITY(1,1) CONSTRAINT PK_RefreshToken PRIMARY KEY
);
GO

CREATE FULLTEXT CATALOG QUADARIOCatalog AS DEFAULT;
GO
CREATE FULLTEXT INDEX ON [NguoiDung] ([TenDayDu], [Email], [Ten]) KEY INDEX PK_NguoiDung;
GO
CREATE FULLTEXT INDEX ON [PhongBan] ([Ten]) KEY INDEX PK_PhongBan;
GO
CREATE FULLTEXT INDEX ON [NhomLamViec] ([Ten]) KEY INDEX PK_NhomLamViec;
GO

-- The root menu, the active language and the captions of the department tree.
SET IDENTITY_INSERT [Menu] ON;
INSERT INTO [Menu] ([Id], [Ten]) VALUES (60, N'Root');
SET IDENTITY_INSERT [Menu] OFF;
SET IDENTITY_INSERT [NgonNgu] ON;
INSERT INTO [NgonNgu] ([Id], [Ten], [KyHieu], [KichHoat]) VALUES (1, N'Tiếng Việt', N'vi', 1);
SET IDENTITY_INSERT [NgonNgu] OFF;
INSERT INTO [BanDich] ([TuKhoa], [Dich], [NgonNguId]) VALUES (N'Them', N'Thêm', 1), (N'Sua', N'Sửa', 1), (N'Xoa', N'Xóa', 1), (N'XemNguoiDung', N'Xem người dùng', 1);
GO
