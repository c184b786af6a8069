-- The access-control store: the seven tables of ACDataSet, and the administrator account that
-- logs in first (login admin, password admin), since only an administrator creates accounts.
CREATE TABLE "TAccount" (
	"AccountID" numeric PRIMARY KEY,
	"Login" varchar(50) NOT NULL UNIQUE,
	"Password" varchar(50) NOT NULL,
	"Privilege" integer NOT NULL,
	"WorkerID" numeric NOT NULL UNIQUE,
	"Tag" bytea
);
CREATE TABLE "TGroup" (
	"GroupID" numeric PRIMARY KEY,
	"Caption" varchar(50) NOT NULL UNIQUE,
	"Description" varchar(200)
);
CREATE TABLE "TPermission" (
	"PermissionID" numeric PRIMARY KEY,
	"Caption" varchar(50) NOT NULL UNIQUE,
	"Description" varchar(200)
);
CREATE TABLE "TRequisite" (
	"RequisiteID" numeric PRIMARY KEY,
	"Caption" varchar(50) NOT NULL UNIQUE,
	"Description" varchar(200)
);
CREATE TABLE "TMember" (
	"GroupID" numeric NOT NULL REFERENCES "TGroup",
	"AccountID" numeric NOT NULL REFERENCES "TAccount",
	PRIMARY KEY ("GroupID", "AccountID")
);
CREATE TABLE "TPermissionAssignment" (
	"PermissionAssignmentID" numeric PRIMARY KEY,
	"GroupID" numeric NOT NULL REFERENCES "TGroup",
	"PermissionID" numeric NOT NULL REFERENCES "TPermission",
	"IsGranted" boolean NOT NULL
);
CREATE TABLE "TRequisiteAssignment" (
	"RequisiteAssignmentID" numeric PRIMARY KEY,
	"AccountID" numeric NOT NULL REFERENCES "TAccount",
	"RequisiteID" numeric NOT NULL REFERENCES "TRequisite",
	"Data" text
);
INSERT INTO "TAccount" ("AccountID", "Login", "Password", "Privilege", "WorkerID") VALUES (1, 'admin', 'admin', 1, 1);
