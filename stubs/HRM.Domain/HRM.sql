-- The table of the HRM database that QUADARIO.Security reads (NguoiDung.LayDanhSachPhongBan).
CREATE TABLE BoPhan (
    Oid UNIQUEIDENTIFIER NOT NULL CONSTRAINT PK_BoPhan PRIMARY KEY,
    TenBoPhan NVARCHAR(255) NULL,
    GCRecord INT NULL
);
